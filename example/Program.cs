/*
 * Sends one serialized message between two P2PSocket instances on loopback ports 47101 and 47102
 * and prints what arrives. Bob's DataArrival handler turns the bytes back into a MsgEntity, casts
 * its content to UserInfo, and sets the event that Main waits on for at most five seconds before
 * stopping both sockets.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Com.Belvolor.QQ.NetWork;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            SerializersClass serializers = new SerializersClass();
            // Set by bob's handler, so Main does not stop the sockets before the datagram is
            // handled.
            ManualResetEvent received = new ManualResetEvent(false);
            P2PSocket alice = new P2PSocket();
            P2PSocket bob = new P2PSocket();
            alice.Sock_Error += Console.WriteLine;
            bob.Sock_Error += Console.WriteLine;
            bob.DataArrival += delegate(byte[] Data, IPAddress Ip, int Port)
            {
                MsgEntity msg = (MsgEntity)serializers.DeSerializeBinary(new MemoryStream(Data));
                UserInfo user = (UserInfo)msg.MsgContent;
                Console.WriteLine("from {0}:{1} MsgType {2} FromId {3} nikeName {4}",
                    Ip, Port, msg.MsgType, msg.FromId, user.nikeName);
                received.Set();
            };
            // If alice fails to start, bob's Start is never called. Both sockets are still stopped
            // afterwards, so an unstarted one may report through Sock_Error.
            if (alice.Start(47101) && bob.Start(47102))
            {
                // 一行数据库记录: qq, nikeName, description, headImg, sex, BirsDay, contray, ip, port, state
                object[] row = { 10001, "alice", "hello", "1.png", 1, "1990-01-01", "CN", "127.0.0.1", 47101, 1 };
                MsgEntity msg = new MsgEntity(1, 10002, 10001, new UserInfo(row));
                alice.Send(IPAddress.Loopback, 47102, serializers.SerializeBinary(msg).ToArray());
                // The wait ends after five seconds without a signal and its result is ignored, so
                // a lost datagram only means nothing is printed.
                received.WaitOne(5000);
            }
            alice.Stop();
            bob.Stop();
        }
    }
}
