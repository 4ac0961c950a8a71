/*
 * Holds two serializable records: UserInfo keeps a user's profile, address and port, filled from a
 * ten-element object array or copied from another UserInfo, and MsgEntity carries a message's
 * sender, owner, type and content. Being Serializable, both can go through BinaryFormatter.
 */
using System;
using System.Net;

namespace Com.Belvolor.QQ.NetWork
{
    [Serializable]
    public class UserInfo
    {
        public int qq;
        public String passWD;
        public String Key;
        public String nikeName;
        public String description;
        public String headImg;
        public int state;
        public IPAddress ip;
        public int port;
        public int sex;
        public String BirsDay;
        public String contray;
        public UserInfo()
        {
        }

        public UserInfo(object[] ss)
        {
            setValues(ss);
        }
        public UserInfo(object[] ss, String key)
        {
            setValues(ss);
            this.Key = key;
        }
        /// <summary>
        /// Copies profile fields only; passWD, ip, port and state keep this instance's current
        /// values.
        /// </summary>
        public void update(UserInfo ss)
        {
            this.qq = ss.qq;
            this.Key = ss.Key;
            this.nikeName = ss.nikeName;
            this.description = ss.description;
            this.headImg = ss.headImg;
            this.sex = ss.sex;
            this.BirsDay = ss.BirsDay;
            this.contray = ss.contray;
        }

        /// <summary>
        /// Expects at least ten elements in order: qq, nikeName, description, headImg, sex,
        /// BirsDay, contray, ip, port, state. A null element throws on ToString.
        /// </summary>
        public void setValues(object[] ss)
        {
            this.qq = int.Parse(ss[0].ToString());
            this.nikeName = ss[1].ToString();
            this.description = ss[2].ToString();
            this.headImg = ss[3].ToString();
            this.sex = int.Parse((ss[4].ToString().Equals("")) ? "0" : ss[4].ToString());
            this.BirsDay = ss[5].ToString();
            this.contray = ss[6].ToString();
            this.ip = IPAddress.Parse((ss[7].ToString().Equals("")) ? "0.0.0.0" : ss[7].ToString());
            this.port = int.Parse((ss[8].ToString().Equals("")) ? "0" : ss[8].ToString());
            this.state = int.Parse((ss[9].ToString().Equals("")) ? "0" : ss[9].ToString());
        }
    }

    [Serializable]
    public class MsgEntity
    {
        /**
         * 消息来自
         */
        public int FromId;
        /**
         * 消息归属
         */
        public int UserId;
        public int MsgType;
        /**
         * 具体消息
         * */ 
        public object MsgContent;
        public String Version = "1.0.0.1";

        /// <summary>
        /// Parameter order differs from field order: id goes to UserId, fid to FromId.
        /// </summary>
        public MsgEntity(int MsgType, int id, int fid, object msgContent)
        {
            UserId = id;
            this.MsgType = MsgType;
            this.MsgContent = msgContent;
            this.FromId = fid;
        }
    }
}
