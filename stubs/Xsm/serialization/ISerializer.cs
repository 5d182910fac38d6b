// Stands in for ISerializer<T> of the server maker's serialization library (xsm.serialization.msgpack):
// the stream form of a generated serializer, as Registry calls it.
using System.IO;

namespace xsm.serialization.msgpack
{
    public interface ISerializer<T>
    {
        void Write(Stream dest, T value);
        void Read(Stream src, ref T value);
        T DefaultValue();
    }
}
