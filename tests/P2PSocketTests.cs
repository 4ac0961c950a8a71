/*
 * Exercises P2PSocket over loopback UDP: delivery with the sender's port, restart after Stop,
 * Dispose ending reception, failures reported through Sock_Error, and reception surviving a
 * throwing handler. Listen starts a socket whose DataArrival handler pushes each datagram into the
 * shared got queue. Next takes from that queue with a five-second timeout, so the assertions
 * consume arrivals in the order they came. Sockets are stopped in finally blocks so a failed
 * assertion does not leave a port bound.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Com.Belvolor.QQ.NetWork;
using Xunit;

namespace Com.Belvolor.QQ.NetWork.Tests
{
    // 本类使用端口 47201-47209
    public class P2PSocketTests
    {
        /// <summary>
        /// Filled by DataArrival handlers and drained by Next. BlockingCollection lets Next block
        /// until an item arrives or the timeout passes.
        /// </summary>
        BlockingCollection<Tuple<byte[], IPAddress, int>> got = new BlockingCollection<Tuple<byte[], IPAddress, int>>();

        P2PSocket Listen(int Port)
        {
            P2PSocket sock = new P2PSocket();
            sock.DataArrival += (Data, Ip, From) => got.Add(Tuple.Create(Data, Ip, From));
            Assert.True(sock.Start(Port));
            return sock;
        }

        Tuple<byte[], IPAddress, int> Next()
        {
            Tuple<byte[], IPAddress, int> item;
            // Fails the test after five seconds instead of hanging when nothing arrives.
            Assert.True(got.TryTake(out item, 5000), "no datagram arrived");
            return item;
        }

        [Fact]
        public void SendArrivesWithSenderPortAndStopStops()
        {
            P2PSocket a = Listen(47201);
            P2PSocket b = new P2PSocket();
            bool stopped;
            try
            {
                Assert.True(b.Start(47202));
                // Both Send overloads are used: one takes an IPEndPoint, the other an address and
                // a port. The receiver must see b's bound port 47202 as the third argument.
                b.Send(new IPEndPoint(IPAddress.Loopback, 47201), new byte[] { 1, 2 });
                b.Send(IPAddress.Loopback, 47201, new byte[] { 3 });
                Tuple<byte[], IPAddress, int> first = Next(), second = Next();
                Assert.Equal(new byte[] { 1, 2 }, first.Item1);
                Assert.Equal(IPAddress.Loopback, first.Item2);
                Assert.Equal(47202, first.Item3);
                Assert.Equal(new byte[] { 3 }, second.Item1);
                Assert.Equal(47202, second.Item3);
            }
            finally
            {
                b.Stop();
                // The result is kept and asserted after cleanup, when both sockets have already
                // been stopped.
                stopped = a.Stop();
            }
            Assert.True(stopped);
            Assert.True(a.isStop);
        }

        [Fact]
        public void StartsAgainAfterStop()
        {
            P2PSocket a = Listen(47203);
            try
            {
                // Restarting on 47203 can only succeed if Stop released the port.
                Assert.True(a.Stop());
                Assert.True(a.Start(47203));
                // A plain UdpClient does the sending, so the check after restart does not depend
                // on P2PSocket.Send.
                using (UdpClient peer = new UdpClient(47204))
                {
                    peer.Send(new byte[] { 7 }, 1, new IPEndPoint(IPAddress.Loopback, 47203));
                }
                Assert.Equal(new byte[] { 7 }, Next().Item1);
            }
            finally
            {
                a.Stop();
            }
        }

        [Fact]
        public void DisposeWhileStartedStopsReceiving()
        {
            P2PSocket a = Listen(47207);
            try
            {
                // Dispose is called without Stop first. The half-second wait below expects no
                // datagram to reach the handler afterwards.
                a.Dispose();
                Assert.True(a.isStop);
                using (UdpClient peer = new UdpClient(47208))
                {
                    peer.Send(new byte[] { 1 }, 1, new IPEndPoint(IPAddress.Loopback, 47207));
                }
                Tuple<byte[], IPAddress, int> item;
                Assert.False(got.TryTake(out item, 500), "a datagram arrived after Dispose");
            }
            finally
            {
                a.Stop();
            }
        }

        [Fact]
        public void StartOnBadPortAndStopUnstartedFailWithSockError()
        {
            // 70000 is above the highest port, 65535. The expected message is taken from UdpClient
            // itself, so the test does not depend on the runtime's wording.
            string expected = Assert.Throws<ArgumentOutOfRangeException>(() => new UdpClient(70000)).Message;
            P2PSocket sock = new P2PSocket();
            BlockingCollection<string> errors = new BlockingCollection<string>();
            sock.Sock_Error += errors.Add;
            // Start reports the failure by returning false and raising Sock_Error once with that
            // exception's message.
            Assert.False(sock.Start(70000));
            Assert.Equal(new[] { expected }, errors.ToArray());
            // Stopping a socket that never started returns false and raises a second error.
            Assert.False(sock.Stop());
            Assert.Equal(2, errors.Count);
        }

        [Fact]
        public void ThrowingHandlerDoesNotEndReceiving()
        {
            P2PSocket a = Listen(47205);
            // This handler is added after Listen's handler, so each datagram is queued before this
            // one throws. Getting the second datagram shows that the exception did not end
            // reception.
            a.DataArrival += (Data, Ip, Port) => { throw new InvalidOperationException(); };
            try
            {
                using (UdpClient peer = new UdpClient(47206))
                {
                    IPEndPoint to = new IPEndPoint(IPAddress.Loopback, 47205);
                    peer.Send(new byte[] { 1 }, 1, to);
                    Assert.Equal(new byte[] { 1 }, Next().Item1);
                    peer.Send(new byte[] { 2 }, 1, to);
                    Assert.Equal(new byte[] { 2 }, Next().Item1);
                }
            }
            finally
            {
                a.Stop();
            }
        }
    }
}
