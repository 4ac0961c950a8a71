/*
 * Converts an object to BinaryFormatter bytes in a new MemoryStream and back. DeSerializeBinary
 * rewinds the stream it is given before reading, so it can read a stream that SerializeBinary has
 * just returned.
 */
using System.Runtime.Serialization.Formatters.Binary;

namespace Com.Belvolor.QQ.NetWork
{
    public class SerializersClass
    {
        /// <summary>
        /// 用二进制序列化数据
        /// </summary>
        /// <param name="request">被序列化的对象</param>
        /// <returns>序列化后的数据流</returns>
        public System.IO.MemoryStream SerializeBinary(object request)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter serializer =
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            serializer.Serialize(memStream, request);
            // The returned stream's position is left at its end, after the written bytes.
            return memStream;
        }

        /// <summary>
        /// 解析二进制流
        /// </summary>
        /// <param name="memStream">二进制流，里面有存一些字节</param>
        /// <returns>一个object</returns>
        public object DeSerializeBinary(System.IO.MemoryStream memStream)
        {
            // Without rewinding, reading would start after the last byte and find nothing to
            // deserialize.
            memStream.Position = 0;
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter deserializer =
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            object newobj = deserializer.Deserialize(memStream);
            // The caller's stream is closed here, so it cannot be used again after this call.
            memStream.Close();
            return newobj;
        }
    }
}
