/*
 * Runs a UDP endpoint as a designer component. Start binds a UdpClient to a port and starts a
 * background thread that blocks on Receive and raises DataArrival with each datagram and its
 * sender, while Send writes datagrams out through the same socket. Stop aborts that thread,
 * replaces it with a new unstarted one and closes the socket, so Start and Stop can alternate.
 * Start and Stop report failures through Sock_Error and a false return instead of throwing. The
 * isStop flag records whether the service is running and lets Dispose stop it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using System.Threading;

namespace Com.Belvolor.QQ.NetWork
{
    public class P2PSocket : Component
    {
        #region 生成的代码

        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // 运行中被释放时先停止服务，关闭端口并结束接收线程
            if (disposing && !isStop)
            {
                Stop();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要使用代码编辑器 
        /// 修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        #endregion 生成的代码

        UdpClient UDP_Server;             // UDP 服务
        Thread serverThread;              // 消息接收指定线程     

        /// <summary>
        /// Shared with the receive thread. Each Receive overwrites it with the sender of the latest
        /// datagram, and its Address and Port are read for the event right afterwards. The Any:0
        /// value only serves as the required ref argument.
        /// </summary>
        IPEndPoint remotePoint;       // 远程端点    

        //服务已停止事件标志
        public bool isStop = true;

        public P2PSocket()
        {
            InitializeComponent();    

            remotePoint = new IPEndPoint(IPAddress.Any, 0);   
        
            //实例化监听指定线程
            serverThread = new System.Threading.Thread(ReceiveData);
        }
        public P2PSocket(IContainer container)
        {
            container.Add(this);
            InitializeComponent();   
        
            remotePoint = new IPEndPoint(IPAddress.Any, 0);    
          
            //实例化监听指定线程
            serverThread = new System.Threading.Thread(ReceiveData);
        }

        //定义消息到达事件
        public delegate void DataArrivalEventHandler(byte[] Data, IPAddress Ip, int Port);
        //定义服务断开事件
        public delegate void Sock_ErrorEventHandler(string ErrString);
        //声明响应函数
        public event DataArrivalEventHandler DataArrival;
        public event Sock_ErrorEventHandler Sock_Error;

        /// <summary>
        /// 启用服务
        /// </summary>
        /// <param name="Port">UDP端口</param>
        /// <returns></returns>
        public bool Start(int Port)
        {
            // Remembers the client in use before this call so the catch can tell whether a new one
            // was bound. If the UdpClient constructor throws, UDP_Server still equals this value
            // and nothing is closed.
            UdpClient running = UDP_Server;
            try
            {
                UDP_Server = new UdpClient(Port);    //UDP服务器
                // Stop makes a fresh thread, so Start after Stop starts it again; while started,
                // Start fails at the bind above or here and returns false, and the catch closes
                // the client it bound and keeps the running one.
                serverThread.Start();         //开始端口监听                        
                // Set only after both the bind and the thread start have succeeded.
                isStop = false;
                return true;
            }
            catch (Exception ex)
            {
                if (UDP_Server != running)
                {
                    UDP_Server.Close();
                    UDP_Server = running;
                }
                if (Sock_Error != null)
                {
                    Sock_Error(ex.Message);
                }
                
                return false;
            }
        }

        /// <summary>
        /// 关闭服务
        /// </summary>
        public bool Stop()
        {
            System.Threading.Thread.Sleep(30);
            try
            {
                serverThread.Abort();          //结束消息接收监听进程
                // A Thread object can be started only once, so a fresh unstarted one is stored for
                // the next Start.
                serverThread = new System.Threading.Thread(ReceiveData);
                UDP_Server.Close();            //关闭UDP监听端口
                isStop = true;
                return true;
            }
            catch (Exception ex)
            {
                if (Sock_Error != null)
                {
                    Sock_Error(ex.Message);                
                }
                return false;
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="client">客户端对象</param>
        /// <param name="Data">数据包</param>
        /// <returns></returns>
        public int Send(IPEndPoint client, byte[] Data)
        {
            // Returns the number of bytes handed to the socket. It needs a successful Start first,
            // because UDP_Server is null until then and is closed after Stop.
            return UDP_Server.Client.SendTo(Data, client);
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="ip">发送数据IP</param>
        /// <param name="port">发送端口</param>
        /// <param name="Data">数据包</param>
        /// <returns></returns>
        public int Send(IPAddress ip, int port, byte[] Data)
        {
            return UDP_Server.Client.SendTo(Data, new IPEndPoint(ip, port));
        }

        /// <summary>
        /// 接收数据指定线程回调函数
        /// </summary>
        private void ReceiveData()
        {  
            while (true)
            {
                // Any exception from Receive or from a handler is dropped here, and the loop goes
                // back to reading.
                try
                {
                    Byte[] receiveBytes = UDP_Server.Receive(ref remotePoint);   //从客户端接收数据      
                    if (DataArrival != null)    //是否已经建立消息处理事件，建立则执行，不建立则往下执行。
                    {
                        // Handlers run on this receive thread, so the next datagram is not read
                        // until every handler returns.
                        DataArrival(receiveBytes, remotePoint.Address, remotePoint.Port);             //事件执行
                    }
                    // During this pause, datagrams that arrive wait in the socket's receive buffer
                    // until the next Receive.
                    System.Threading.Thread.Sleep(200);
                }
                catch {
                    
                }
            }
        }
    }
}
