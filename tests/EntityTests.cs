/*
 * Checks MsgEntity and UserInfo. A binary round trip must keep every field, empty columns must
 * become zeros and IPAddress.Any, and update must copy the profile but not the password, address,
 * port or state. Row builds a ten-column record in the order qq, nikeName, description, headImg,
 * sex, BirsDay, contray, ip, port, state, and the caller supplies the sex, ip, port and state
 * columns.
 */
using System.Net;
using Com.Belvolor.QQ.NetWork;
using Xunit;

namespace Com.Belvolor.QQ.NetWork.Tests
{
    public class EntityTests
    {
        static object[] Row(object sex, object ip, object port, object state)
        {
            return new object[] { 10001, "alice", "hello", "1.png", sex, "1990-01-01", "CN", ip, port, state };
        }

        [Fact]
        public void SerializeThenDeSerializeGivesMsgEntityBack()
        {
            SerializersClass serializers = new SerializersClass();
            MsgEntity msg = new MsgEntity(3, 10002, 10001, new UserInfo(Row(1, "127.0.0.1", 47101, 1)));
            // The constructor arguments 3, 10002 and 10001 must come back as MsgType, UserId and
            // FromId, in that order.
            MsgEntity back = (MsgEntity)serializers.DeSerializeBinary(serializers.SerializeBinary(msg));
            UserInfo user = (UserInfo)back.MsgContent;
            Assert.Equal(new[] { 3, 10002, 10001 }, new[] { back.MsgType, back.UserId, back.FromId });
            Assert.Equal(IPAddress.Loopback, user.ip);
            Assert.Equal(new[] { 10001, 1, 47101, 1 }, new[] { user.qq, user.sex, user.port, user.state });
            Assert.Equal(new[] { "alice", "hello", "1.png", "1990-01-01", "CN" },
                new[] { user.nikeName, user.description, user.headImg, user.BirsDay, user.contray });
        }

        [Fact]
        public void EmptyColumnsGiveZeros()
        {
            // Empty strings in the sex, ip, port and state columns must not throw. The numbers
            // become 0 and the address becomes IPAddress.Any.
            UserInfo user = new UserInfo(Row("", "", "", ""));
            Assert.Equal(new[] { 0, 0, 0 }, new[] { user.sex, user.port, user.state });
            Assert.Equal(IPAddress.Any, user.ip);
        }

        [Fact]
        public void KeyConstructorAndUpdateCopyOnlyTheProfile()
        {
            UserInfo from = new UserInfo(new object[] { 20002, "bob", "hi", "2.png", 2, "1991-02-02", "US", "127.0.0.2", 47102, 2 }, "k2");
            Assert.Equal("k2", from.Key);
            from.passWD = "secret";
            UserInfo user = new UserInfo(Row(1, "127.0.0.1", 47101, 1), "k1");
            user.passWD = "pw";
            // After update, qq, sex, Key and the text fields come from the other user. This user
            // keeps its own passWD, ip, port and state.
            user.update(from);
            Assert.Equal(new[] { 20002, 2 }, new[] { user.qq, user.sex });
            Assert.Equal(new[] { "k2", "bob", "hi", "2.png", "1991-02-02", "US" },
                new[] { user.Key, user.nikeName, user.description, user.headImg, user.BirsDay, user.contray });
            Assert.Equal("pw", user.passWD);
            Assert.Equal(IPAddress.Loopback, user.ip);
            Assert.Equal(new[] { 47101, 1 }, new[] { user.port, user.state });
        }
    }
}
