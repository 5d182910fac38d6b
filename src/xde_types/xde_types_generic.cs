/*
 * Defines the plain data types shared across the program (mesh pieces, a matrix, typed pairs,
 * typed lists, frame statistics). For each type there is a companion xde_ class that encodes it as
 * an array whose header counts the type's fields. Every companion offers static size, serialize
 * and deserialize over a byte[] at an offset, each returning the bytes counted, written or
 * consumed, plus Write and Read over a Stream through Registry. Composite companions call the
 * static members of their fields' companions: vector_pair_int_int hands each element to
 * xde_pair_int_int, and pair_string_vector_double nests xde_vector_double. Lists may be null when
 * written and always come back non-null, and every type compares by field values.
 */
using System;
using System.IO;
using System.Linq;
using xsm.serialization.msgpack;

namespace xde_types
{
    /// <summary>
    /// Names of the Unity object a component comes from (alias path and hierarchy path).
    /// </summary>
    public class component_data
    {
        /// <summary>
        /// Either name may be null. Equality and hashing treat null as a value of its own: two
        /// nulls compare equal, and a null name adds 0 to the hash.
        /// </summary>
        public string apiname;
        public string fullname;

        /// <summary>
        /// Compares both names with the static object.Equals, which is true for two nulls and
        /// otherwise uses string value equality. A null other, or any object that is not a
        /// component_data, gives false.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is component_data
                && Equals(this.apiname, ((component_data)other).apiname)
                && Equals(this.fullname, ((component_data)other).fullname);
        }
        /// <summary>
        /// XORs the two string hashes, using 0 for a null. When apiname equals fullname the two
        /// hashes cancel to 0, because x ^ x is 0, and swapping the two names gives the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.apiname == null ? 0 : this.apiname.GetHashCode()) ^ (this.fullname == null ? 0 : this.fullname.GetHashCode());
        }
        /// <summary>
        /// Casts to object before the null checks so the comparison does not call this operator
        /// again. Two nulls are equal, a single null is not, and in every other case Equals
        /// decides.
        /// </summary>
        public static bool operator ==(component_data l, component_data r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// Defined as the negation of ==, so the two operators always agree, including on nulls.
        /// </summary>
        public static bool operator !=(component_data l, component_data r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes component_data as a two-element array, apiname then fullname. size, serialize,
    /// deserialize, Write and Read all keep that order.
    /// </summary>
    public class xde_component_data : ISerializer<xde_types.component_data>
    {
        /// <summary>
        /// Adds the header for 2 and the size xde_string reports for each name. The result holds
        /// for the names at the moment of the call, so it must be recomputed if a name changes
        /// before serialize.
        /// </summary>
        public static int size(ref xde_types.component_data _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_string.size(ref _value.apiname);
            res += xde_types.xde_string.size(ref _value.fullname);
            return res;
        }
        /// <summary>
        /// Returns the bytes written from offset. Each field starts at offset + res, so the fields
        /// sit back to back with nothing in between.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.component_data value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_string.serialize(dest, value.apiname, offset + res);
            res += xde_types.xde_string.serialize(dest, value.fullname, offset + res);
            return res;
        }
        /// <summary>
        /// A null _value is replaced by default_value before its fields are read into. The header
        /// count goes to n and is not checked against 2.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.component_data _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_string.deserialize(src, ref _value.apiname, offset + res);
            res += xde_types.xde_string.deserialize(src, ref _value.fullname, offset + res);
            return res;
        }
        /// <summary>The out form some generated files use (C# can't overload on ref/out alone, hence the unused last parameter).</summary>
        public static int deserialize(byte[] src, out xde_types.component_data _value, int offset, bool outForm = true)
        {
            // Starts from a fresh default instead of any value the caller holds, then delegates to
            // the ref form, so both overloads consume the same bytes.
            _value = default_value();
            return deserialize(src, ref _value, offset);
        }
        /// <summary>
        /// True only when xde_string reports a fixed size. List sizes elsewhere use this to choose
        /// between multiplying one element's size and summing every element.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_string.fixedSize) return false;
                if (!xde_types.xde_string.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Each name comes from xde_string.default_value, which gives deserialize a complete
        /// instance to write into.
        /// </summary>
        public static xde_types.component_data default_value()
        {
            var res = new xde_types.component_data();
            res.apiname = xde_types.xde_string.default_value();
            res.fullname = xde_types.xde_string.default_value();
            return res;
        }
        /// <summary>
        /// Each name comes from xde_string.random_value, independently of the other.
        /// </summary>
        public static xde_types.component_data random_value()
        {
            var res = new xde_types.component_data();
            res.apiname = xde_types.xde_string.random_value();
            res.fullname = xde_types.xde_string.random_value();
            return res;
        }
        /// <summary>
        /// Stream counterpart of serialize: an array header of 2, then each name through Registry
        /// as a string.
        /// </summary>
        public void Write(Stream dest, xde_types.component_data value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<string>(dest, value.apiname);
            Registry.Write<string>(dest, value.fullname);
        }
        /// <summary>
        /// Reads the header and discards its count. value must be non-null, because both names are
        /// filled through ref.
        /// </summary>
        public void Read(Stream src, ref xde_types.component_data value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<string>(src, ref value.apiname);
            Registry.Read<string>(src, ref value.fullname);
        }
        /// <summary>
        /// Instance form of default_value, for callers that reach this serializer through
        /// ISerializer.
        /// </summary>
        public xde_types.component_data DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Two vertex indices (an edge of a mesh).
    /// </summary>
    public class fixed_vector2i
    {
        /// <summary>
        /// Unsigned indices; equality treats (i, j) as ordered.
        /// </summary>
        public uint i;
        public uint j;

        /// <summary>
        /// Both indices must match in order, so (1, 2) differs from (2, 1). The uint values are
        /// boxed for the static object.Equals call and compared by value.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is fixed_vector2i
                && Equals(this.i, ((fixed_vector2i)other).i)
                && Equals(this.j, ((fixed_vector2i)other).j);
        }
        /// <summary>
        /// A uint hashes to its own value. So (1, 2) and (2, 1) both hash to 1 ^ 2 = 3, and any (n,
        /// n) hashes to 0. Equal pairs still always share a hash, which is the rule hash-based
        /// collections depend on.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.i.GetHashCode() ^ this.j.GetHashCode();
        }
        /// <summary>
        /// The object casts keep the null tests from re-entering this operator. Two nulls are
        /// equal, a single null is not, and otherwise Equals decides.
        /// </summary>
        public static bool operator ==(fixed_vector2i l, fixed_vector2i r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// Negation of ==, so the two operators always give opposite answers.
        /// </summary>
        public static bool operator !=(fixed_vector2i l, fixed_vector2i r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes fixed_vector2i as a two-element array [i, j], with each index handled by xde_uint.
    /// </summary>
    public class xde_fixed_vector2i : ISerializer<xde_types.fixed_vector2i>
    {
        /// <summary>
        /// Header for 2 plus the two uint sizes. It reads the fields, so _value must be non-null.
        /// </summary>
        public static int size(ref xde_types.fixed_vector2i _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_uint.size(ref _value.i);
            res += xde_types.xde_uint.size(ref _value.j);
            return res;
        }
        /// <summary>
        /// Writes the header, then i, then j, contiguously from offset, and returns how far it
        /// advanced.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.fixed_vector2i value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_uint.serialize(dest, value.i, offset + res);
            res += xde_types.xde_uint.serialize(dest, value.j, offset + res);
            return res;
        }
        /// <summary>
        /// Accepts a null _value by building one with default_value. The ref parameter is what lets
        /// that new instance reach the caller.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.fixed_vector2i _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_uint.deserialize(src, ref _value.i, offset + res);
            res += xde_types.xde_uint.deserialize(src, ref _value.j, offset + res);
            return res;
        }
        /// <summary>
        /// True when xde_uint.fixedSize is true. That lets xde_mesh_batch.size price all edges as
        /// Count times the size of the first edge.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_uint.fixedSize) return false;
                if (!xde_types.xde_uint.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Both indices come from xde_uint.default_value.
        /// </summary>
        public static xde_types.fixed_vector2i default_value()
        {
            var res = new xde_types.fixed_vector2i();
            res.i = xde_types.xde_uint.default_value();
            res.j = xde_types.xde_uint.default_value();
            return res;
        }
        /// <summary>
        /// Both indices are random and independent, so they are not tied to any vertex list.
        /// </summary>
        public static xde_types.fixed_vector2i random_value()
        {
            var res = new xde_types.fixed_vector2i();
            res.i = xde_types.xde_uint.random_value();
            res.j = xde_types.xde_uint.random_value();
            return res;
        }
        /// <summary>
        /// Same order as serialize, header count 2 first; each index goes through Registry as uint.
        /// </summary>
        public void Write(Stream dest, xde_types.fixed_vector2i value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<uint>(dest, value.i);
            Registry.Write<uint>(dest, value.j);
        }
        /// <summary>
        /// value must already exist, because i and j are read into it by ref.
        /// </summary>
        public void Read(Stream src, ref xde_types.fixed_vector2i value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<uint>(src, ref value.i);
            Registry.Read<uint>(src, ref value.j);
        }
        public xde_types.fixed_vector2i DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Three vertex indices (a triangle of a mesh).
    /// </summary>
    public class fixed_vector3i
    {
        /// <summary>
        /// Three unsigned indices, compared in order.
        /// </summary>
        public uint i;
        public uint j;
        public uint k;

        /// <summary>
        /// All three indices must match position by position, so (0, 1, 2) differs from (2, 1, 0).
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is fixed_vector3i
                && Equals(this.i, ((fixed_vector3i)other).i)
                && Equals(this.j, ((fixed_vector3i)other).j)
                && Equals(this.k, ((fixed_vector3i)other).k);
        }
        /// <summary>
        /// XOR of three uint values. (1, 2, 3) hashes to 1 ^ 2 ^ 3 = 0, the same as the default (0,
        /// 0, 0), and every ordering of the same three indices hashes alike.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.i.GetHashCode() ^ this.j.GetHashCode() ^ this.k.GetHashCode();
        }
        /// <summary>
        /// Null-aware equality. The casts to object keep the null tests from calling this operator
        /// again.
        /// </summary>
        public static bool operator ==(fixed_vector3i l, fixed_vector3i r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// Negation of ==, so the two operators always agree.
        /// </summary>
        public static bool operator !=(fixed_vector3i l, fixed_vector3i r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes fixed_vector3i as a three-element array [i, j, k], with each index handled by
    /// xde_uint.
    /// </summary>
    public class xde_fixed_vector3i : ISerializer<xde_types.fixed_vector3i>
    {
        /// <summary>
        /// Header for 3 plus three uint sizes. _value must be non-null because each field is read.
        /// </summary>
        public static int size(ref xde_types.fixed_vector3i _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(3);
            res += xde_types.xde_uint.size(ref _value.i);
            res += xde_types.xde_uint.size(ref _value.j);
            res += xde_types.xde_uint.size(ref _value.k);
            return res;
        }
        /// <summary>
        /// Writes i, j and k in that order after the header. Each write starts where the previous
        /// one ended, at offset + res.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.fixed_vector3i value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 3, offset + res);
            res += xde_types.xde_uint.serialize(dest, value.i, offset + res);
            res += xde_types.xde_uint.serialize(dest, value.j, offset + res);
            res += xde_types.xde_uint.serialize(dest, value.k, offset + res);
            return res;
        }
        /// <summary>
        /// Creates the instance from default_value when _value is null, then overwrites i, j and k
        /// in order. Returns the bytes taken from src.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.fixed_vector3i _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_uint.deserialize(src, ref _value.i, offset + res);
            res += xde_types.xde_uint.deserialize(src, ref _value.j, offset + res);
            res += xde_types.xde_uint.deserialize(src, ref _value.k, offset + res);
            return res;
        }
        /// <summary>
        /// True exactly when xde_uint.fixedSize is true. xde_mesh_batch.size uses this to decide
        /// how to size its triangles list.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_uint.fixedSize) return false;
                if (!xde_types.xde_uint.fixedSize) return false;
                if (!xde_types.xde_uint.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// All three indices come from xde_uint.default_value.
        /// </summary>
        public static xde_types.fixed_vector3i default_value()
        {
            var res = new xde_types.fixed_vector3i();
            res.i = xde_types.xde_uint.default_value();
            res.j = xde_types.xde_uint.default_value();
            res.k = xde_types.xde_uint.default_value();
            return res;
        }
        /// <summary>
        /// Three independent random indices.
        /// </summary>
        public static xde_types.fixed_vector3i random_value()
        {
            var res = new xde_types.fixed_vector3i();
            res.i = xde_types.xde_uint.random_value();
            res.j = xde_types.xde_uint.random_value();
            res.k = xde_types.xde_uint.random_value();
            return res;
        }
        /// <summary>
        /// Header of 3, then i, j and k through Registry, in the same order as serialize.
        /// </summary>
        public void Write(Stream dest, xde_types.fixed_vector3i value)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write<uint>(dest, value.i);
            Registry.Write<uint>(dest, value.j);
            Registry.Write<uint>(dest, value.k);
        }
        /// <summary>
        /// Reads in the same order Write uses. value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.fixed_vector3i value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<uint>(src, ref value.i);
            Registry.Read<uint>(src, ref value.j);
            Registry.Read<uint>(src, ref value.k);
        }
        public xde_types.fixed_vector3i DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// A mesh as data: vertices, triangles and edges.
    /// </summary>
    public class mesh_batch
    {
        /// <summary>
        /// Triangles and edges hold vertex indices. The serializer never checks any index against
        /// vertices.Count.
        /// </summary>
        public XSMList<xde.unity.math.Vector3d> vertices;
        public XSMList<xde_types.fixed_vector3i> triangles;
        public XSMList<xde_types.fixed_vector2i> edges;

        /// <summary>
        /// Compares the three lists element by element, in order, using each element's Equals. All
        /// three lists must be non-null on both sides, because SequenceEqual throws on a null
        /// source; default_value and deserialize always leave them non-null.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is mesh_batch
                && this.vertices.SequenceEqual(((mesh_batch)other).vertices)
                && this.triangles.SequenceEqual(((mesh_batch)other).triangles)
                && this.edges.SequenceEqual(((mesh_batch)other).edges);
        }
        /// <summary>
        /// Hashes through each list's own GetHashCode, using 0 for a null list, and XORs the three
        /// results.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.vertices == null ? 0 : this.vertices.GetHashCode()) ^ (this.triangles == null ? 0 : this.triangles.GetHashCode()) ^ (this.edges == null ? 0 : this.edges.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality. Two non-null batches are equal only if all three lists match
        /// element by element.
        /// </summary>
        public static bool operator ==(mesh_batch l, mesh_batch r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// Negation of ==.
        /// </summary>
        public static bool operator !=(mesh_batch l, mesh_batch r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes mesh_batch as a three-element array of arrays: vertices, triangles, edges. Each
    /// inner array starts with its own count header.
    /// </summary>
    public class xde_mesh_batch : ISerializer<xde_types.mesh_batch>
    {
        /// <summary>
        /// Adds the outer header and then, for each of the three lists, a count header plus the
        /// element sizes. A null list costs the same as an empty one, headerSize3(0), matching what
        /// serialize writes.
        /// </summary>
        public static int size(ref xde_types.mesh_batch _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(3);
            if (_value.vertices != null)
            {
                res += xsm_headers.headerSize3(_value.vertices.Count);
                if (_value.vertices.Count > 0)
                {
                    // When Vector3d encodes to a fixed size, the first vertex stands in for all of
                    // them. 100 vertices of size s then add 100 * s without measuring the other
                    // 99.
                    if (xde_types.xde_vector3d.fixedSize)
                    {
                        xde.unity.math.Vector3d _tmp = _value.vertices[0];
                        res += _value.vertices.Count * xde_types.xde_vector3d.size(ref _tmp);
                    }
                    else
                    {
                        // Per-element path: each vertex is copied to _tmp because size takes a
                        // ref, and it is measured on its own.
                        for (int i = 0; i < _value.vertices.Count; i++)
                        {
                            xde.unity.math.Vector3d _tmp = _value.vertices[i];
                            res += xde_types.xde_vector3d.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            if (_value.triangles != null)
            {
                res += xsm_headers.headerSize3(_value.triangles.Count);
                if (_value.triangles.Count > 0)
                {
                    // Triangles take the same shortcut only when xde_fixed_vector3i.fixedSize
                    // holds, which depends on xde_uint alone.
                    if (xde_types.xde_fixed_vector3i.fixedSize)
                    {
                        xde_types.fixed_vector3i _tmp = _value.triangles[0];
                        res += _value.triangles.Count * xde_types.xde_fixed_vector3i.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.triangles.Count; i++)
                        {
                            xde_types.fixed_vector3i _tmp = _value.triangles[i];
                            res += xde_types.xde_fixed_vector3i.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            // Edges come last, in the same position serialize gives them. A null list again counts
            // as headerSize3(0).
            if (_value.edges != null)
            {
                res += xsm_headers.headerSize3(_value.edges.Count);
                if (_value.edges.Count > 0)
                {
                    // The edge shortcut depends on xde_fixed_vector2i.fixedSize. When it holds,
                    // the first edge must be non-null, because its fields are read to get the
                    // size.
                    if (xde_types.xde_fixed_vector2i.fixedSize)
                    {
                        xde_types.fixed_vector2i _tmp = _value.edges[0];
                        res += _value.edges.Count * xde_types.xde_fixed_vector2i.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.edges.Count; i++)
                        {
                            xde_types.fixed_vector2i _tmp = _value.edges[i];
                            res += xde_types.xde_fixed_vector2i.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Writes the three lists one after another, each as a count followed by its elements. A
        /// reader must take them in that same order.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.mesh_batch value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 3, offset + res);
            // A null list is written as a zero count, so it reads back as an empty list rather
            // than null.
            int vertices_count = value.vertices == null ? 0 : value.vertices.Count;
            res += xsm_headers.serializeArrayHeader(dest, vertices_count, offset + res);
            for (int i = 0; i < vertices_count; i++)
            {
                res += xde_types.xde_vector3d.serialize(dest, value.vertices[i], offset + res);
            }
            // Triangles follow the vertices directly. Their count header starts exactly where the
            // last vertex ended.
            int triangles_count = value.triangles == null ? 0 : value.triangles.Count;
            res += xsm_headers.serializeArrayHeader(dest, triangles_count, offset + res);
            for (int i = 0; i < triangles_count; i++)
            {
                res += xde_types.xde_fixed_vector3i.serialize(dest, value.triangles[i], offset + res);
            }
            // Edges are written last. The returned res covers the outer header and all three
            // lists.
            int edges_count = value.edges == null ? 0 : value.edges.Count;
            res += xsm_headers.serializeArrayHeader(dest, edges_count, offset + res);
            for (int i = 0; i < edges_count; i++)
            {
                res += xde_types.xde_fixed_vector2i.serialize(dest, value.edges[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes each list into the XSMList that is already there, when there is one, so a reused
        /// mesh_batch keeps its buffers whenever the new counts fit.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.mesh_batch _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            // The outer count goes to n. The three lists are then read by position, without
            // checking that n is 3.
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int vertices_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref vertices_count);
            // A missing list is built from the incoming count, and each slot is given a default
            // Vector3d before Count is raised to that count.
            if (_value.vertices == null)
            {
                _value.vertices = new XSMList<xde.unity.math.Vector3d>(vertices_count);
                for (int i = 0; i < vertices_count; i++)
                {
                    _value.vertices[i] = xde_types.xde_vector3d.default_value();
                }
            }
            else if (_value.vertices.Capacity < vertices_count)
            {
                // Growing keeps the first prev slots and gives only the new ones defaults. With
                // capacity 8 and 10 incoming vertices, only slots 8 and 9 are filled.
                int prev = _value.vertices.Capacity;
                _value.vertices.Capacity = vertices_count;
                for (int i = prev; i < vertices_count; i++)
                {
                    _value.vertices[i] = xde_types.xde_vector3d.default_value();
                }
            }
            // Shrinking needs no separate branch. With capacity 8 and 3 incoming vertices, only
            // Count drops to 3, and the old slots stay in the buffer beyond Count.
            _value.vertices.Count = vertices_count;
            for (int i = 0; i < vertices_count; i++)
            {
                // Decoded by ref into Data, so each slot is written in place rather than through
                // the indexer.
                res += xde_types.xde_vector3d.deserialize(src, ref _value.vertices.Data[i], offset + res);
            }
            int triangles_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref triangles_count);
            // Triangles use the same reuse rule. xde_fixed_vector3i.deserialize creates an element
            // when its slot is null, and otherwise overwrites the default in place.
            if (_value.triangles == null)
            {
                _value.triangles = new XSMList<xde_types.fixed_vector3i>(triangles_count);
                for (int i = 0; i < triangles_count; i++)
                {
                    _value.triangles[i] = xde_types.xde_fixed_vector3i.default_value();
                }
            }
            else if (_value.triangles.Capacity < triangles_count)
            {
                int prev = _value.triangles.Capacity;
                _value.triangles.Capacity = triangles_count;
                for (int i = prev; i < triangles_count; i++)
                {
                    _value.triangles[i] = xde_types.xde_fixed_vector3i.default_value();
                }
            }
            // Count is set only after capacity has been ensured above, so every index below
            // triangles_count has a slot.
            _value.triangles.Count = triangles_count;
            for (int i = 0; i < triangles_count; i++)
            {
                res += xde_types.xde_fixed_vector3i.deserialize(src, ref _value.triangles.Data[i], offset + res);
            }
            // Edges are read last, matching serialize. Reading them in any other order would
            // misparse the lists around them.
            int edges_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref edges_count);
            if (_value.edges == null)
            {
                _value.edges = new XSMList<xde_types.fixed_vector2i>(edges_count);
                for (int i = 0; i < edges_count; i++)
                {
                    _value.edges[i] = xde_types.xde_fixed_vector2i.default_value();
                }
            }
            else if (_value.edges.Capacity < edges_count)
            {
                int prev = _value.edges.Capacity;
                _value.edges.Capacity = edges_count;
                for (int i = prev; i < edges_count; i++)
                {
                    _value.edges[i] = xde_types.xde_fixed_vector2i.default_value();
                }
            }
            // Same shrink-or-grow outcome as for the other two lists. Count ends equal to
            // edges_count.
            _value.edges.Count = edges_count;
            for (int i = 0; i < edges_count; i++)
            {
                res += xde_types.xde_fixed_vector2i.deserialize(src, ref _value.edges.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false, because the three list lengths vary.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Three empty, non-null lists, which lets Equals run on a fresh instance.
        /// </summary>
        public static xde_types.mesh_batch default_value()
        {
            var res = new xde_types.mesh_batch();
            res.vertices = new XSMList<xde.unity.math.Vector3d>();
            res.triangles = new XSMList<xde_types.fixed_vector3i>();
            res.edges = new XSMList<xde_types.fixed_vector2i>();
            return res;
        }
        /// <summary>
        /// Three random vertices, triangles and edges each. The indices are random uint values and
        /// are not tied to the three vertices.
        /// </summary>
        public static xde_types.mesh_batch random_value()
        {
            var res = new xde_types.mesh_batch();
            res.vertices = new XSMList<xde.unity.math.Vector3d>(3);
            for (int i = 0; i < 3; i++) { res.vertices.Add(xde_types.xde_vector3d.random_value()); }
            res.triangles = new XSMList<xde_types.fixed_vector3i>(3);
            for (int i = 0; i < 3; i++) { res.triangles.Add(xde_types.xde_fixed_vector3i.random_value()); }
            res.edges = new XSMList<xde_types.fixed_vector2i>(3);
            for (int i = 0; i < 3; i++) { res.edges.Add(xde_types.xde_fixed_vector2i.random_value()); }
            return res;
        }
        /// <summary>
        /// Writes the three lists through Registry as XSMList of their element types, in the same
        /// order as serialize.
        /// </summary>
        public void Write(Stream dest, xde_types.mesh_batch value)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write<XSMList<xde.unity.math.Vector3d>>(dest, value.vertices);
            Registry.Write<XSMList<xde_types.fixed_vector3i>>(dest, value.triangles);
            Registry.Write<XSMList<xde_types.fixed_vector2i>>(dest, value.edges);
        }
        /// <summary>
        /// value must be non-null. Each list is read by ref, so Registry can replace or refill it.
        /// </summary>
        public void Read(Stream src, ref xde_types.mesh_batch value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde.unity.math.Vector3d>>(src, ref value.vertices);
            Registry.Read<XSMList<xde_types.fixed_vector3i>>(src, ref value.triangles);
            Registry.Read<XSMList<xde_types.fixed_vector2i>>(src, ref value.edges);
        }
        public xde_types.mesh_batch DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// A rows x cols matrix, row after row in data.
    /// </summary>
    public class matrix_double
    {
        /// <summary>
        /// rows and cols travel beside data and are never checked against data.Count. A 2 by 3
        /// matrix with 4 values in data is encoded and decoded as it is.
        /// </summary>
        public int rows;
        public int cols;
        public XSMList<double> data;

        /// <summary>
        /// rows, cols and the data contents must all match, and data must be non-null on both sides
        /// for SequenceEqual. Values are compared with double.Equals, under which NaN equals NaN.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is matrix_double
                && Equals(this.rows, ((matrix_double)other).rows)
                && Equals(this.cols, ((matrix_double)other).cols)
                && this.data.SequenceEqual(((matrix_double)other).data);
        }
        /// <summary>
        /// Ints hash to themselves, so a 2 by 3 and a 3 by 2 matrix sharing one data list hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.rows.GetHashCode() ^ this.cols.GetHashCode() ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality. The object casts avoid calling this operator recursively.
        /// </summary>
        public static bool operator ==(matrix_double l, matrix_double r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        /// <summary>
        /// Negation of ==.
        /// </summary>
        public static bool operator !=(matrix_double l, matrix_double r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes matrix_double as [rows, cols, data], where data is a nested array of doubles.
    /// </summary>
    public class xde_matrix_double : ISerializer<xde_types.matrix_double>
    {
        /// <summary>
        /// When xde_double.fixedSize holds, a matrix with 6 values costs the outer header, two int
        /// sizes, headerSize3(6) and 6 times the size of one double.
        /// </summary>
        public static int size(ref xde_types.matrix_double _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(3);
            res += xde_types.xde_int.size(ref _value.rows);
            res += xde_types.xde_int.size(ref _value.cols);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    if (xde_types.xde_double.fixedSize)
                    {
                        double _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_double.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            double _tmp = _value.data[i];
                            res += xde_types.xde_double.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Writes rows, then cols, then the data array. The dimensions are written exactly as
        /// stored, whatever data holds.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.matrix_double value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 3, offset + res);
            res += xde_types.xde_int.serialize(dest, value.rows, offset + res);
            res += xde_types.xde_int.serialize(dest, value.cols, offset + res);
            // A null data list is written as a zero count, so it reads back as an empty list.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_double.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Fills rows and cols first, then data, reusing the existing data list when its capacity
        /// is enough.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.matrix_double _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_int.deserialize(src, ref _value.rows, offset + res);
            res += xde_types.xde_int.deserialize(src, ref _value.cols, offset + res);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // A missing list is built from the incoming count, and each new slot gets
            // xde_double.default_value.
            if (_value.data == null)
            {
                _value.data = new XSMList<double>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_double.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                // Growing from capacity 4 to 9 values gives slots 4 to 8 defaults. Slots 0 to 3
                // are then overwritten by the loop below.
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_double.default_value();
                }
            }
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                // Each double is read by ref directly into the backing Data array.
                res += xde_types.xde_double.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false, because the data length varies.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// rows and cols come from xde_int.default_value and data is empty, so the dimensions need
        /// not agree with data.
        /// </summary>
        public static xde_types.matrix_double default_value()
        {
            var res = new xde_types.matrix_double();
            res.rows = xde_types.xde_int.default_value();
            res.cols = xde_types.xde_int.default_value();
            res.data = new XSMList<double>();
            return res;
        }
        /// <summary>
        /// rows and cols are independent random ints, not derived from data, which always gets
        /// three values.
        /// </summary>
        public static xde_types.matrix_double random_value()
        {
            var res = new xde_types.matrix_double();
            res.rows = xde_types.xde_int.random_value();
            res.cols = xde_types.xde_int.random_value();
            res.data = new XSMList<double>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_double.random_value()); }
            return res;
        }
        /// <summary>
        /// Header of 3, then rows, cols and data through Registry, in serialize order.
        /// </summary>
        public void Write(Stream dest, xde_types.matrix_double value)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write<int>(dest, value.rows);
            Registry.Write<int>(dest, value.cols);
            Registry.Write<XSMList<double>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null. data is read by ref, so Registry can replace or refill the list.
        /// </summary>
        public void Read(Stream src, ref xde_types.matrix_double value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<int>(src, ref value.rows);
            Registry.Read<int>(src, ref value.cols);
            Registry.Read<XSMList<double>>(src, ref value.data);
        }
        public xde_types.matrix_double DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// A plain ordered pair of ints. It is also the element type of vector_pair_int_int.
    /// </summary>
    public class pair_int_int
    {
        public int first;
        public int second;

        /// <summary>
        /// Leaves both fields 0. default_value uses this constructor before it assigns the fields.
        /// </summary>
        public pair_int_int() { }
        public pair_int_int(int first, int second) { this.first = first; this.second = second; }

        /// <summary>
        /// first must equal first and second must equal second, so (1, 2) and (2, 1) differ.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is pair_int_int
                && Equals(this.first, ((pair_int_int)other).first)
                && Equals(this.second, ((pair_int_int)other).second);
        }
        /// <summary>
        /// Ints hash to themselves, so (1, 2) and (2, 1) share the hash 1 ^ 2 = 3 even though they
        /// are unequal.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.first.GetHashCode() ^ this.second.GetHashCode();
        }
        /// <summary>
        /// Null-aware equality. Two nulls are equal and a single null is not.
        /// </summary>
        public static bool operator ==(pair_int_int l, pair_int_int r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(pair_int_int l, pair_int_int r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes pair_int_int as [first, second], each handled by xde_int.
    /// </summary>
    public class xde_pair_int_int : ISerializer<xde_types.pair_int_int>
    {
        /// <summary>
        /// Header for 2 plus two int sizes. _value must be non-null, because its fields are read.
        /// </summary>
        public static int size(ref xde_types.pair_int_int _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_int.size(ref _value.first);
            res += xde_types.xde_int.size(ref _value.second);
            return res;
        }
        /// <summary>
        /// Writes first, then second. Returns the bytes written, which a list serializer adds to
        /// its running offset.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.pair_int_int value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_int.serialize(dest, value.first, offset + res);
            res += xde_types.xde_int.serialize(dest, value.second, offset + res);
            return res;
        }
        /// <summary>
        /// A null _value becomes a fresh default, which makes the pre-filled list slots optional
        /// for this element type.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.pair_int_int _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_int.deserialize(src, ref _value.first, offset + res);
            res += xde_types.xde_int.deserialize(src, ref _value.second, offset + res);
            return res;
        }
        /// <summary>
        /// True when xde_int.fixedSize is true. xde_vector_pair_int_int.size then multiplies the
        /// first pair's size by the count.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_int.fixedSize) return false;
                if (!xde_types.xde_int.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Both fields from xde_int.default_value.
        /// </summary>
        public static xde_types.pair_int_int default_value()
        {
            var res = new xde_types.pair_int_int();
            res.first = xde_types.xde_int.default_value();
            res.second = xde_types.xde_int.default_value();
            return res;
        }
        /// <summary>
        /// Two independent random ints.
        /// </summary>
        public static xde_types.pair_int_int random_value()
        {
            var res = new xde_types.pair_int_int();
            res.first = xde_types.xde_int.random_value();
            res.second = xde_types.xde_int.random_value();
            return res;
        }
        /// <summary>
        /// Header of 2, then both ints through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.pair_int_int value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<int>(dest, value.first);
            Registry.Write<int>(dest, value.second);
        }
        /// <summary>
        /// value must be non-null; both fields are read into it by ref.
        /// </summary>
        public void Read(Stream src, ref xde_types.pair_int_int value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<int>(src, ref value.first);
            Registry.Read<int>(src, ref value.second);
        }
        public xde_types.pair_int_int DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// An int paired with a double, compared field by field.
    /// </summary>
    public class pair_int_double
    {
        public int first;
        public double second;

        /// <summary>
        /// Leaves first at 0 and second at 0.0 until the fields are assigned.
        /// </summary>
        public pair_int_double() { }
        public pair_int_double(int first, double second) { this.first = first; this.second = second; }

        /// <summary>
        /// Both fields must match. Boxed doubles compare with double.Equals, so a pair holding NaN
        /// equals another pair with the same int and NaN.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is pair_int_double
                && Equals(this.first, ((pair_int_double)other).first)
                && Equals(this.second, ((pair_int_double)other).second);
        }
        /// <summary>
        /// XOR of the int's hash and the double's hash, so equal pairs always share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.first.GetHashCode() ^ this.second.GetHashCode();
        }
        /// <summary>
        /// Null-aware equality. The casts keep this operator from re-entering itself.
        /// </summary>
        public static bool operator ==(pair_int_double l, pair_int_double r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(pair_int_double l, pair_int_double r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes pair_int_double as [first, second], with the int through xde_int and the double
    /// through xde_double.
    /// </summary>
    public class xde_pair_int_double : ISerializer<xde_types.pair_int_double>
    {
        /// <summary>
        /// Header for 2 plus the int size and the double size.
        /// </summary>
        public static int size(ref xde_types.pair_int_double _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_int.size(ref _value.first);
            res += xde_types.xde_double.size(ref _value.second);
            return res;
        }
        /// <summary>
        /// Writes the int first, then the double, so a reader sees the int at offset plus the
        /// header.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.pair_int_double value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_int.serialize(dest, value.first, offset + res);
            res += xde_types.xde_double.serialize(dest, value.second, offset + res);
            return res;
        }
        /// <summary>
        /// Creates the pair if needed, then reads the int and the double in order. Returns the
        /// bytes consumed.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.pair_int_double _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_int.deserialize(src, ref _value.first, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.second, offset + res);
            return res;
        }
        /// <summary>
        /// Both xde_int and xde_double must report fixed sizes. If either does not, lists of these
        /// pairs are sized element by element.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_int.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Defaults from the two element serializers.
        /// </summary>
        public static xde_types.pair_int_double default_value()
        {
            var res = new xde_types.pair_int_double();
            res.first = xde_types.xde_int.default_value();
            res.second = xde_types.xde_double.default_value();
            return res;
        }
        /// <summary>
        /// Independent random int and double.
        /// </summary>
        public static xde_types.pair_int_double random_value()
        {
            var res = new xde_types.pair_int_double();
            res.first = xde_types.xde_int.random_value();
            res.second = xde_types.xde_double.random_value();
            return res;
        }
        /// <summary>
        /// Header of 2, then the int and the double through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.pair_int_double value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<int>(dest, value.first);
            Registry.Write<double>(dest, value.second);
        }
        /// <summary>
        /// value must be non-null before the call.
        /// </summary>
        public void Read(Stream src, ref xde_types.pair_int_double value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<int>(src, ref value.first);
            Registry.Read<double>(src, ref value.second);
        }
        public xde_types.pair_int_double DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Two doubles, compared in order.
    /// </summary>
    public class pair_double_double
    {
        public double first;
        public double second;

        public pair_double_double() { }
        public pair_double_double(double first, double second) { this.first = first; this.second = second; }

        /// <summary>
        /// Both doubles must match in order. NaN equals NaN here, because the comparison goes
        /// through double.Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is pair_double_double
                && Equals(this.first, ((pair_double_double)other).first)
                && Equals(this.second, ((pair_double_double)other).second);
        }
        /// <summary>
        /// XOR of the two double hashes, so swapping first and second keeps the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.first.GetHashCode() ^ this.second.GetHashCode();
        }
        /// <summary>
        /// Null-aware equality. Two nulls are equal.
        /// </summary>
        public static bool operator ==(pair_double_double l, pair_double_double r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(pair_double_double l, pair_double_double r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes pair_double_double as [first, second], each handled by xde_double.
    /// </summary>
    public class xde_pair_double_double : ISerializer<xde_types.pair_double_double>
    {
        /// <summary>
        /// Header for 2 plus two double sizes.
        /// </summary>
        public static int size(ref xde_types.pair_double_double _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_double.size(ref _value.first);
            res += xde_types.xde_double.size(ref _value.second);
            return res;
        }
        /// <summary>
        /// Writes first, then second, after the header.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.pair_double_double value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_double.serialize(dest, value.first, offset + res);
            res += xde_types.xde_double.serialize(dest, value.second, offset + res);
            return res;
        }
        /// <summary>
        /// A null _value is replaced by a default pair before reading.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.pair_double_double _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_double.deserialize(src, ref _value.first, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.second, offset + res);
            return res;
        }
        /// <summary>
        /// True exactly when xde_double.fixedSize is true.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Both fields from xde_double.default_value.
        /// </summary>
        public static xde_types.pair_double_double default_value()
        {
            var res = new xde_types.pair_double_double();
            res.first = xde_types.xde_double.default_value();
            res.second = xde_types.xde_double.default_value();
            return res;
        }
        /// <summary>
        /// Two independent random doubles.
        /// </summary>
        public static xde_types.pair_double_double random_value()
        {
            var res = new xde_types.pair_double_double();
            res.first = xde_types.xde_double.random_value();
            res.second = xde_types.xde_double.random_value();
            return res;
        }
        /// <summary>
        /// Header of 2, then both doubles through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.pair_double_double value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<double>(dest, value.first);
            Registry.Write<double>(dest, value.second);
        }
        /// <summary>
        /// Reads into an existing pair; value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.pair_double_double value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<double>(src, ref value.first);
            Registry.Read<double>(src, ref value.second);
        }
        public xde_types.pair_double_double DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// An int paired with a string that may be null.
    /// </summary>
    public class pair_int_string
    {
        public int first;
        public string second;

        /// <summary>
        /// Leaves second null until it is assigned, while default_value fills it from xde_string.
        /// </summary>
        public pair_int_string() { }
        public pair_int_string(int first, string second) { this.first = first; this.second = second; }

        /// <summary>
        /// The strings compare by value, and two null strings count as equal.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is pair_int_string
                && Equals(this.first, ((pair_int_string)other).first)
                && Equals(this.second, ((pair_int_string)other).second);
        }
        /// <summary>
        /// A null second adds 0 to the hash, so (5, null) hashes like the int 5 alone.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.first.GetHashCode() ^ (this.second == null ? 0 : this.second.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality over whole pairs.
        /// </summary>
        public static bool operator ==(pair_int_string l, pair_int_string r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(pair_int_string l, pair_int_string r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes pair_int_string as [first, second], with the string handled by xde_string.
    /// </summary>
    public class xde_pair_int_string : ISerializer<xde_types.pair_int_string>
    {
        /// <summary>
        /// Header for 2 plus the int size and the string's size. The string part depends on its
        /// contents unless xde_string reports a fixed size.
        /// </summary>
        public static int size(ref xde_types.pair_int_string _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_int.size(ref _value.first);
            res += xde_types.xde_string.size(ref _value.second);
            return res;
        }
        /// <summary>
        /// Writes the int, then the string, returning the total bytes.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.pair_int_string value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_int.serialize(dest, value.first, offset + res);
            res += xde_types.xde_string.serialize(dest, value.second, offset + res);
            return res;
        }
        /// <summary>
        /// Reads the int, then the string, into a pair that is created when null.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.pair_int_string _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_int.deserialize(src, ref _value.first, offset + res);
            res += xde_types.xde_string.deserialize(src, ref _value.second, offset + res);
            return res;
        }
        /// <summary>
        /// True only if both xde_int and xde_string report fixed sizes. When it is false, lists of
        /// these pairs measure each element.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_int.fixedSize) return false;
                if (!xde_types.xde_string.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Defaults from the two element serializers.
        /// </summary>
        public static xde_types.pair_int_string default_value()
        {
            var res = new xde_types.pair_int_string();
            res.first = xde_types.xde_int.default_value();
            res.second = xde_types.xde_string.default_value();
            return res;
        }
        /// <summary>
        /// A random int and a random string from xde_string.
        /// </summary>
        public static xde_types.pair_int_string random_value()
        {
            var res = new xde_types.pair_int_string();
            res.first = xde_types.xde_int.random_value();
            res.second = xde_types.xde_string.random_value();
            return res;
        }
        /// <summary>
        /// Header of 2, then the int and the string through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.pair_int_string value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<int>(dest, value.first);
            Registry.Write<string>(dest, value.second);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.pair_int_string value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<int>(src, ref value.first);
            Registry.Read<string>(src, ref value.second);
        }
        public xde_types.pair_int_string DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// A string, which may be null, paired with a double.
    /// </summary>
    public class pair_string_double
    {
        public string first;
        public double second;

        public pair_string_double() { }
        public pair_string_double(string first, double second) { this.first = first; this.second = second; }

        /// <summary>
        /// The strings compare by value, null included, and the doubles through double.Equals, so
        /// NaN equals NaN.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is pair_string_double
                && Equals(this.first, ((pair_string_double)other).first)
                && Equals(this.second, ((pair_string_double)other).second);
        }
        /// <summary>
        /// A null first contributes 0, leaving only the double's hash.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.first == null ? 0 : this.first.GetHashCode()) ^ this.second.GetHashCode();
        }
        /// <summary>
        /// Null-aware equality over whole pairs.
        /// </summary>
        public static bool operator ==(pair_string_double l, pair_string_double r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(pair_string_double l, pair_string_double r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes pair_string_double as [first, second], with the string first.
    /// </summary>
    public class xde_pair_string_double : ISerializer<xde_types.pair_string_double>
    {
        /// <summary>
        /// Header for 2, the string's size, then the double's size.
        /// </summary>
        public static int size(ref xde_types.pair_string_double _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_string.size(ref _value.first);
            res += xde_types.xde_double.size(ref _value.second);
            return res;
        }
        /// <summary>
        /// Writes the string, then the double. Each one starts at offset + res.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.pair_string_double value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_string.serialize(dest, value.first, offset + res);
            res += xde_types.xde_double.serialize(dest, value.second, offset + res);
            return res;
        }
        /// <summary>
        /// Creates the pair when it is null, then reads the string and the double in order.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.pair_string_double _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_string.deserialize(src, ref _value.first, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.second, offset + res);
            return res;
        }
        /// <summary>
        /// True only if both the string and the double encoders report fixed sizes.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_string.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Defaults from xde_string and xde_double.
        /// </summary>
        public static xde_types.pair_string_double default_value()
        {
            var res = new xde_types.pair_string_double();
            res.first = xde_types.xde_string.default_value();
            res.second = xde_types.xde_double.default_value();
            return res;
        }
        /// <summary>
        /// Independent random string and double.
        /// </summary>
        public static xde_types.pair_string_double random_value()
        {
            var res = new xde_types.pair_string_double();
            res.first = xde_types.xde_string.random_value();
            res.second = xde_types.xde_double.random_value();
            return res;
        }
        /// <summary>
        /// Header of 2, then the string and the double through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.pair_string_double value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<string>(dest, value.first);
            Registry.Write<double>(dest, value.second);
        }
        /// <summary>
        /// value must be non-null; both fields are read by ref.
        /// </summary>
        public void Read(Stream src, ref xde_types.pair_string_double value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<string>(src, ref value.first);
            Registry.Read<double>(src, ref value.second);
        }
        public xde_types.pair_string_double DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// A long first value handled by xde_ref, paired with a double.
    /// </summary>
    public class pair_ref_double
    {
        public long first;
        public double second;

        public pair_ref_double() { }
        public pair_ref_double(long first, double second) { this.first = first; this.second = second; }

        /// <summary>
        /// Both fields must match. The long compares by value and the double by double.Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is pair_ref_double
                && Equals(this.first, ((pair_ref_double)other).first)
                && Equals(this.second, ((pair_ref_double)other).second);
        }
        /// <summary>
        /// XOR of the long's hash and the double's hash.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.first.GetHashCode() ^ this.second.GetHashCode();
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(pair_ref_double l, pair_ref_double r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(pair_ref_double l, pair_ref_double r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes pair_ref_double as [first, second], sending first through xde_ref rather than a
    /// plain long encoder.
    /// </summary>
    public class xde_pair_ref_double : ISerializer<xde_types.pair_ref_double>
    {
        /// <summary>
        /// Header for 2, the size xde_ref reports for first, and the double's size.
        /// </summary>
        public static int size(ref xde_types.pair_ref_double _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_ref.size(ref _value.first);
            res += xde_types.xde_double.size(ref _value.second);
            return res;
        }
        /// <summary>
        /// Writes first through xde_ref, then the double.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.pair_ref_double value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_ref.serialize(dest, value.first, offset + res);
            res += xde_types.xde_double.serialize(dest, value.second, offset + res);
            return res;
        }
        /// <summary>
        /// Reads first through xde_ref into the long field, then the double.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.pair_ref_double _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_ref.deserialize(src, ref _value.first, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.second, offset + res);
            return res;
        }
        /// <summary>
        /// True only if both xde_ref and xde_double report fixed sizes.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_ref.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// first from xde_ref.default_value and second from xde_double.default_value.
        /// </summary>
        public static xde_types.pair_ref_double default_value()
        {
            var res = new xde_types.pair_ref_double();
            res.first = xde_types.xde_ref.default_value();
            res.second = xde_types.xde_double.default_value();
            return res;
        }
        /// <summary>
        /// first from xde_ref.random_value and a random double.
        /// </summary>
        public static xde_types.pair_ref_double random_value()
        {
            var res = new xde_types.pair_ref_double();
            res.first = xde_types.xde_ref.random_value();
            res.second = xde_types.xde_double.random_value();
            return res;
        }
        /// <summary>
        /// The Stream path sends first through Registry as long, while the byte path uses xde_ref.
        /// The two paths choose their encoders separately.
        /// </summary>
        public void Write(Stream dest, xde_types.pair_ref_double value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<long>(dest, value.first);
            Registry.Write<double>(dest, value.second);
        }
        /// <summary>
        /// Reads first as long and second as double; value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.pair_ref_double value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<long>(src, ref value.first);
            Registry.Read<double>(src, ref value.second);
        }
        public xde_types.pair_ref_double DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// An int paired with an xde.unity.math.Displacementd.
    /// </summary>
    public class pair_int_Displacementd
    {
        public int first;
        public xde.unity.math.Displacementd second;

        /// <summary>
        /// Leaves second at the default of its type until it is assigned.
        /// </summary>
        public pair_int_Displacementd() { }
        public pair_int_Displacementd(int first, xde.unity.math.Displacementd second) { this.first = first; this.second = second; }

        /// <summary>
        /// The int compares by value, and second through Displacementd's own Equals via the static
        /// object.Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is pair_int_Displacementd
                && Equals(this.first, ((pair_int_Displacementd)other).first)
                && Equals(this.second, ((pair_int_Displacementd)other).second);
        }
        /// <summary>
        /// Calls second.GetHashCode directly, so second must be usable as a receiver here.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.first.GetHashCode() ^ this.second.GetHashCode();
        }
        /// <summary>
        /// Null-aware equality over whole pairs.
        /// </summary>
        public static bool operator ==(pair_int_Displacementd l, pair_int_Displacementd r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(pair_int_Displacementd l, pair_int_Displacementd r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes pair_int_Displacementd as [first, second], with the pose handled by
    /// xde_displacementd.
    /// </summary>
    public class xde_pair_int_Displacementd : ISerializer<xde_types.pair_int_Displacementd>
    {
        /// <summary>
        /// Header for 2, the int's size and the size xde_displacementd reports.
        /// </summary>
        public static int size(ref xde_types.pair_int_Displacementd _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_int.size(ref _value.first);
            res += xde_types.xde_displacementd.size(ref _value.second);
            return res;
        }
        /// <summary>
        /// Writes the int, then the Displacementd, in that order.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.pair_int_Displacementd value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_int.serialize(dest, value.first, offset + res);
            res += xde_types.xde_displacementd.serialize(dest, value.second, offset + res);
            return res;
        }
        /// <summary>
        /// Reads the int, then the Displacementd by ref into second.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.pair_int_Displacementd _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_int.deserialize(src, ref _value.first, offset + res);
            res += xde_types.xde_displacementd.deserialize(src, ref _value.second, offset + res);
            return res;
        }
        /// <summary>
        /// True only if both xde_int and xde_displacementd report fixed sizes.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_int.fixedSize) return false;
                if (!xde_types.xde_displacementd.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// second comes from xde_displacementd.default_value, not from the constructor.
        /// </summary>
        public static xde_types.pair_int_Displacementd default_value()
        {
            var res = new xde_types.pair_int_Displacementd();
            res.first = xde_types.xde_int.default_value();
            res.second = xde_types.xde_displacementd.default_value();
            return res;
        }
        /// <summary>
        /// A random int and a random displacement.
        /// </summary>
        public static xde_types.pair_int_Displacementd random_value()
        {
            var res = new xde_types.pair_int_Displacementd();
            res.first = xde_types.xde_int.random_value();
            res.second = xde_types.xde_displacementd.random_value();
            return res;
        }
        /// <summary>
        /// Header of 2, then the int and the Displacementd through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.pair_int_Displacementd value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<int>(dest, value.first);
            Registry.Write<xde.unity.math.Displacementd>(dest, value.second);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.pair_int_Displacementd value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<int>(src, ref value.first);
            Registry.Read<xde.unity.math.Displacementd>(src, ref value.second);
        }
        public xde_types.pair_int_Displacementd DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// An xde.unity.math.Displacementd paired with an xde.unity.math.Twist.
    /// </summary>
    public class pair_Displacementd_Twistd
    {
        public xde.unity.math.Displacementd first;
        public xde.unity.math.Twist second;

        public pair_Displacementd_Twistd() { }
        public pair_Displacementd_Twistd(xde.unity.math.Displacementd first, xde.unity.math.Twist second) { this.first = first; this.second = second; }

        /// <summary>
        /// Each part compares through its own Equals via the static object.Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is pair_Displacementd_Twistd
                && Equals(this.first, ((pair_Displacementd_Twistd)other).first)
                && Equals(this.second, ((pair_Displacementd_Twistd)other).second);
        }
        /// <summary>
        /// Calls GetHashCode on both parts directly and XORs the results.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.first.GetHashCode() ^ this.second.GetHashCode();
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(pair_Displacementd_Twistd l, pair_Displacementd_Twistd r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(pair_Displacementd_Twistd l, pair_Displacementd_Twistd r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes pair_Displacementd_Twistd as [first, second], with the Twist handled by xde_twistd.
    /// </summary>
    public class xde_pair_Displacementd_Twistd : ISerializer<xde_types.pair_Displacementd_Twistd>
    {
        /// <summary>
        /// Header for 2 plus the sizes from xde_displacementd and xde_twistd.
        /// </summary>
        public static int size(ref xde_types.pair_Displacementd_Twistd _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_displacementd.size(ref _value.first);
            res += xde_types.xde_twistd.size(ref _value.second);
            return res;
        }
        /// <summary>
        /// Writes the displacement, then the twist.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.pair_Displacementd_Twistd value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_displacementd.serialize(dest, value.first, offset + res);
            res += xde_types.xde_twistd.serialize(dest, value.second, offset + res);
            return res;
        }
        /// <summary>
        /// Reads the displacement, then the twist, into a pair that is created when null.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.pair_Displacementd_Twistd _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_displacementd.deserialize(src, ref _value.first, offset + res);
            res += xde_types.xde_twistd.deserialize(src, ref _value.second, offset + res);
            return res;
        }
        /// <summary>
        /// True only if both part encoders report fixed sizes.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_displacementd.fixedSize) return false;
                if (!xde_types.xde_twistd.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Both parts from their encoders' default_value.
        /// </summary>
        public static xde_types.pair_Displacementd_Twistd default_value()
        {
            var res = new xde_types.pair_Displacementd_Twistd();
            res.first = xde_types.xde_displacementd.default_value();
            res.second = xde_types.xde_twistd.default_value();
            return res;
        }
        /// <summary>
        /// Independent random displacement and twist.
        /// </summary>
        public static xde_types.pair_Displacementd_Twistd random_value()
        {
            var res = new xde_types.pair_Displacementd_Twistd();
            res.first = xde_types.xde_displacementd.random_value();
            res.second = xde_types.xde_twistd.random_value();
            return res;
        }
        /// <summary>
        /// Header of 2, then the displacement and the twist through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.pair_Displacementd_Twistd value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<xde.unity.math.Displacementd>(dest, value.first);
            Registry.Write<xde.unity.math.Twist>(dest, value.second);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.pair_Displacementd_Twistd value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<xde.unity.math.Displacementd>(src, ref value.first);
            Registry.Read<xde.unity.math.Twist>(src, ref value.second);
        }
        public xde_types.pair_Displacementd_Twistd DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a single XSMList&lt;double&gt; so it can travel as a one-field record.
    /// </summary>
    public class vector_double
    {
        public XSMList<double> data;

        /// <summary>
        /// Element-by-element comparison. data must be non-null on both sides, and NaN entries
        /// compare as equal.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_double
                && this.data.SequenceEqual(((vector_double)other).data);
        }
        /// <summary>
        /// Uses the list's own GetHashCode, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_double l, vector_double r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_double l, vector_double r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_double as an outer one-element array that holds the data array: [[d0, d1,
    /// ...]].
    /// </summary>
    public class xde_vector_double : ISerializer<xde_types.vector_double>
    {
        /// <summary>
        /// headerSize3(1) for the wrapper, then the inner count header and the elements. With
        /// xde_double.fixedSize and 4 values, that is four times one double's size.
        /// </summary>
        public static int size(ref xde_types.vector_double _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    if (xde_types.xde_double.fixedSize)
                    {
                        double _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_double.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            double _tmp = _value.data[i];
                            res += xde_types.xde_double.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Writes the wrapper header of 1, then the data count, then each double.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_double value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null data list becomes a zero count, so it reads back as an empty list.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_double.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Reads the wrapper header, then the inner count, and decodes into the existing data list
        /// when there is one.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_double _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // A missing list is built from the incoming count and given default doubles before
            // Count is set.
            if (_value.data == null)
            {
                _value.data = new XSMList<double>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_double.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                // Growing from capacity prev keeps the old slots, which the loop below overwrites
                // anyway.
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_double.default_value();
                }
            }
            // Count follows the incoming count whether the list grew or shrank.
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_double.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false, because the data length varies. pair_string_vector_double.fixedSize
        /// inherits this false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null data list.
        /// </summary>
        public static xde_types.vector_double default_value()
        {
            var res = new xde_types.vector_double();
            res.data = new XSMList<double>();
            return res;
        }
        /// <summary>
        /// Always three random doubles.
        /// </summary>
        public static xde_types.vector_double random_value()
        {
            var res = new xde_types.vector_double();
            res.data = new XSMList<double>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_double.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry as XSMList&lt;double&gt;.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_double value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<double>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null. data is read by ref.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_double value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<double>>(src, ref value.data);
        }
        public xde_types.vector_double DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a single XSMList&lt;int&gt;.
    /// </summary>
    public class vector_int
    {
        public XSMList<int> data;

        /// <summary>
        /// The ints are compared in order. data must be non-null on both sides.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_int
                && this.data.SequenceEqual(((vector_int)other).data);
        }
        /// <summary>
        /// Uses the list's own GetHashCode, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_int l, vector_int r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_int l, vector_int r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_int as [[i0, i1, ...]].
    /// </summary>
    public class xde_vector_int : ISerializer<xde_types.vector_int>
    {
        /// <summary>
        /// Wrapper header, inner count header and the ints. With xde_int.fixedSize, the ints cost
        /// Count times the first one's size.
        /// </summary>
        public static int size(ref xde_types.vector_int _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    if (xde_types.xde_int.fixedSize)
                    {
                        int _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_int.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            int _tmp = _value.data[i];
                            res += xde_types.xde_int.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// offset defaults to 0, so serialize(dest, value) writes from the start of dest.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_int value, int offset = 0)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_int.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// offset defaults to 0 here as well, so this pairs with the two-argument serialize call.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_int _value, int offset = 0)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // Reuses the existing list when there is one. A missing list is built from the
            // incoming count with default ints.
            if (_value.data == null)
            {
                _value.data = new XSMList<int>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_int.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                // Capacity grows to data_count, and the new slots get default ints.
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_int.default_value();
                }
            }
            // Count set to the decoded length before the elements are read by ref.
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_int.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_int default_value()
        {
            var res = new xde_types.vector_int();
            res.data = new XSMList<int>();
            return res;
        }
        /// <summary>
        /// Always three random ints.
        /// </summary>
        public static xde_types.vector_int random_value()
        {
            var res = new xde_types.vector_int();
            res.data = new XSMList<int>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_int.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_int value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<int>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_int value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<int>>(src, ref value.data);
        }
        public xde_types.vector_int DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a single XSMList&lt;float&gt;.
    /// </summary>
    public class vector_float
    {
        public XSMList<float> data;

        /// <summary>
        /// The floats are compared in order with float.Equals, so NaN equals NaN. data must be
        /// non-null on both sides.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_float
                && this.data.SequenceEqual(((vector_float)other).data);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_float l, vector_float r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_float l, vector_float r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_float as [[f0, f1, ...]], with each value handled by xde_float.
    /// </summary>
    public class xde_vector_float : ISerializer<xde_types.vector_float>
    {
        /// <summary>
        /// Wrapper header, count header and the float sizes, multiplied from the first one when
        /// xde_float.fixedSize holds.
        /// </summary>
        public static int size(ref xde_types.vector_float _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    if (xde_types.xde_float.fixedSize)
                    {
                        float _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_float.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            float _tmp = _value.data[i];
                            res += xde_types.xde_float.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, the count, then each float.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_float value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_float.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes into the existing float list when its capacity suffices, and grows it otherwise.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_float _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // A missing list is built and filled with default floats up to the incoming count.
            if (_value.data == null)
            {
                _value.data = new XSMList<float>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_float.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_float.default_value();
                }
            }
            // Count follows the decoded length.
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_float.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_float default_value()
        {
            var res = new xde_types.vector_float();
            res.data = new XSMList<float>();
            return res;
        }
        /// <summary>
        /// Always three random floats.
        /// </summary>
        public static xde_types.vector_float random_value()
        {
            var res = new xde_types.vector_float();
            res.data = new XSMList<float>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_float.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry as XSMList&lt;float&gt;.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_float value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<float>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_float value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<float>>(src, ref value.data);
        }
        public xde_types.vector_float DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a single XSMList&lt;bool&gt;.
    /// </summary>
    public class vector_bool
    {
        public XSMList<bool> data;

        /// <summary>
        /// The flags are compared in order. data must be non-null on both sides.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_bool
                && this.data.SequenceEqual(((vector_bool)other).data);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_bool l, vector_bool r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_bool l, vector_bool r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_bool as [[b0, b1, ...]], with each flag handled by xde_bool.
    /// </summary>
    public class xde_vector_bool : ISerializer<xde_types.vector_bool>
    {
        /// <summary>
        /// When xde_bool.fixedSize holds, 10 flags cost ten times the first flag's size, plus the
        /// two headers.
        /// </summary>
        public static int size(ref xde_types.vector_bool _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    if (xde_types.xde_bool.fixedSize)
                    {
                        bool _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_bool.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            bool _tmp = _value.data[i];
                            res += xde_types.xde_bool.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Wrapper header, count, then one xde_bool encoding per flag.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_bool value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_bool.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes the flags into the existing list when there is one.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_bool _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // A missing list gets default flags in each slot before Count is set.
            if (_value.data == null)
            {
                _value.data = new XSMList<bool>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_bool.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_bool.default_value();
                }
            }
            // Count follows the decoded length.
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_bool.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_bool default_value()
        {
            var res = new xde_types.vector_bool();
            res.data = new XSMList<bool>();
            return res;
        }
        /// <summary>
        /// Always three random flags.
        /// </summary>
        public static xde_types.vector_bool random_value()
        {
            var res = new xde_types.vector_bool();
            res.data = new XSMList<bool>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_bool.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_bool value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<bool>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_bool value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<bool>>(src, ref value.data);
        }
        public xde_types.vector_bool DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a single XSMList&lt;string&gt;. Entries may be null.
    /// </summary>
    public class vector_string
    {
        public XSMList<string> data;

        /// <summary>
        /// The strings are compared in order by value. Null entries match null entries, because
        /// SequenceEqual's default comparer handles nulls.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_string
                && this.data.SequenceEqual(((vector_string)other).data);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_string l, vector_string r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_string l, vector_string r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_string as [[s0, s1, ...]], with each string handled by xde_string.
    /// </summary>
    public class xde_vector_string : ISerializer<xde_types.vector_string>
    {
        /// <summary>
        /// Multiplies the first string's size by Count only when xde_string.fixedSize holds.
        /// Otherwise each string is measured, since strings of different lengths usually encode to
        /// different sizes.
        /// </summary>
        public static int size(ref xde_types.vector_string _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    if (xde_types.xde_string.fixedSize)
                    {
                        // Shortcut path: only data[0] is measured, and it stands for every entry.
                        string _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_string.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            // Per-element path: each string is copied to _tmp, because size takes
                            // a ref.
                            string _tmp = _value.data[i];
                            res += xde_types.xde_string.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Wrapper header, count, then each string in list order.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_string value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_string.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes the strings into the existing list, creating or growing it first.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_string _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // A missing list is built from the incoming count, with each slot set to
            // xde_string.default_value.
            if (_value.data == null)
            {
                _value.data = new XSMList<string>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_string.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_string.default_value();
                }
            }
            // Count follows the decoded length. Each string is then read by ref into its slot.
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_string.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_string default_value()
        {
            var res = new xde_types.vector_string();
            res.data = new XSMList<string>();
            return res;
        }
        /// <summary>
        /// Always three random strings.
        /// </summary>
        public static xde_types.vector_string random_value()
        {
            var res = new xde_types.vector_string();
            res.data = new XSMList<string>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_string.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_string value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<string>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_string value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<string>>(src, ref value.data);
        }
        public xde_types.vector_string DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a single XSMList&lt;long&gt; whose entries are handled by xde_ref.
    /// </summary>
    public class vector_ref
    {
        public XSMList<long> data;

        /// <summary>
        /// The longs are compared in order. data must be non-null on both sides.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_ref
                && this.data.SequenceEqual(((vector_ref)other).data);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_ref l, vector_ref r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_ref l, vector_ref r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_ref as [[r0, r1, ...]], with each long going through xde_ref.
    /// </summary>
    public class xde_vector_ref : ISerializer<xde_types.vector_ref>
    {
        /// <summary>
        /// Multiplies the first entry's size by Count when xde_ref.fixedSize holds, and otherwise
        /// measures each entry.
        /// </summary>
        public static int size(ref xde_types.vector_ref _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    if (xde_types.xde_ref.fixedSize)
                    {
                        long _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_ref.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            long _tmp = _value.data[i];
                            res += xde_types.xde_ref.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Wrapper header, count, then one xde_ref encoding per entry.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_ref value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_ref.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes the entries into the existing list when there is one.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_ref _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // A missing list is filled with xde_ref.default_value in each slot.
            if (_value.data == null)
            {
                _value.data = new XSMList<long>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_ref.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_ref.default_value();
                }
            }
            // Count follows the decoded length.
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_ref.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_ref default_value()
        {
            var res = new xde_types.vector_ref();
            res.data = new XSMList<long>();
            return res;
        }
        /// <summary>
        /// Always three entries from xde_ref.random_value.
        /// </summary>
        public static xde_types.vector_ref random_value()
        {
            var res = new xde_types.vector_ref();
            res.data = new XSMList<long>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_ref.random_value()); }
            return res;
        }
        /// <summary>
        /// The Stream path writes the list as XSMList&lt;long&gt; through Registry, while the byte
        /// path uses xde_ref per entry.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_ref value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<long>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_ref value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<long>>(src, ref value.data);
        }
        public xde_types.vector_ref DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a list of pair_int_int.
    /// </summary>
    public class vector_pair_int_int
    {
        public XSMList<xde_types.pair_int_int> data;

        /// <summary>
        /// Compares the pairs in order through pair_int_int.Equals. data must be non-null on both
        /// sides.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_pair_int_int
                && this.data.SequenceEqual(((vector_pair_int_int)other).data);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_pair_int_int l, vector_pair_int_int r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_pair_int_int l, vector_pair_int_int r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_pair_int_int as [[[a0, b0], [a1, b1], ...]]: the wrapper, the list, then one
    /// two-element array per pair.
    /// </summary>
    public class xde_vector_pair_int_int : ISerializer<xde_types.vector_pair_int_int>
    {
        /// <summary>
        /// Each pair must be non-null, because xde_pair_int_int.size reads its fields.
        /// </summary>
        public static int size(ref xde_types.vector_pair_int_int _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    // When xde_pair_int_int.fixedSize holds, 50 pairs cost 50 times the first
                    // pair's size, and only the first pair is read.
                    if (xde_types.xde_pair_int_int.fixedSize)
                    {
                        xde_types.pair_int_int _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_pair_int_int.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            xde_types.pair_int_int _tmp = _value.data[i];
                            res += xde_types.xde_pair_int_int.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Each pair is written by xde_pair_int_int.serialize at the running offset.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_pair_int_int value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_pair_int_int.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes the pairs into the existing list, reusing the pair objects already in its slots.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_pair_int_int _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // A missing list is built from the incoming count, with a fresh default pair in each
            // slot.
            if (_value.data == null)
            {
                _value.data = new XSMList<xde_types.pair_int_int>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_int_int.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                // Growing from capacity prev gives only slots prev and above new default pairs.
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_int_int.default_value();
                }
            }
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                // The slot is passed by ref, so xde_pair_int_int.deserialize updates the pair that
                // is there, or stores a new one when the slot is null.
                res += xde_types.xde_pair_int_int.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_pair_int_int default_value()
        {
            var res = new xde_types.vector_pair_int_int();
            res.data = new XSMList<xde_types.pair_int_int>();
            return res;
        }
        /// <summary>
        /// Always three random pairs.
        /// </summary>
        public static xde_types.vector_pair_int_int random_value()
        {
            var res = new xde_types.vector_pair_int_int();
            res.data = new XSMList<xde_types.pair_int_int>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_pair_int_int.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry as XSMList&lt;pair_int_int&gt;.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_pair_int_int value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<xde_types.pair_int_int>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_pair_int_int value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde_types.pair_int_int>>(src, ref value.data);
        }
        public xde_types.vector_pair_int_int DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a list of pair_int_double.
    /// </summary>
    public class vector_pair_int_double
    {
        public XSMList<xde_types.pair_int_double> data;

        /// <summary>
        /// Compares the pairs in order through pair_int_double.Equals, under which NaN seconds
        /// match.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_pair_int_double
                && this.data.SequenceEqual(((vector_pair_int_double)other).data);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_pair_int_double l, vector_pair_int_double r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_pair_int_double l, vector_pair_int_double r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_pair_int_double as [[[i, d], ...]].
    /// </summary>
    public class xde_vector_pair_int_double : ISerializer<xde_types.vector_pair_int_double>
    {
        /// <summary>
        /// The shortcut needs xde_pair_int_double.fixedSize, which needs both xde_int and
        /// xde_double to be fixed. Otherwise every pair is measured.
        /// </summary>
        public static int size(ref xde_types.vector_pair_int_double _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    if (xde_types.xde_pair_int_double.fixedSize)
                    {
                        xde_types.pair_int_double _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_pair_int_double.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            xde_types.pair_int_double _tmp = _value.data[i];
                            res += xde_types.xde_pair_int_double.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Each pair is written at the running offset by xde_pair_int_double.serialize.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_pair_int_double value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_pair_int_double.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes the pairs into existing or newly created slots.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_pair_int_double _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // A missing list gets default pairs up to the incoming count.
            if (_value.data == null)
            {
                _value.data = new XSMList<xde_types.pair_int_double>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_int_double.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_int_double.default_value();
                }
            }
            // Count follows the decoded length before the pairs are read by ref.
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_pair_int_double.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_pair_int_double default_value()
        {
            var res = new xde_types.vector_pair_int_double();
            res.data = new XSMList<xde_types.pair_int_double>();
            return res;
        }
        /// <summary>
        /// Always three random pairs.
        /// </summary>
        public static xde_types.vector_pair_int_double random_value()
        {
            var res = new xde_types.vector_pair_int_double();
            res.data = new XSMList<xde_types.pair_int_double>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_pair_int_double.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_pair_int_double value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<xde_types.pair_int_double>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_pair_int_double value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde_types.pair_int_double>>(src, ref value.data);
        }
        public xde_types.vector_pair_int_double DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a list of pair_double_double.
    /// </summary>
    public class vector_pair_double_double
    {
        public XSMList<xde_types.pair_double_double> data;

        /// <summary>
        /// Compares the pairs in order. data must be non-null on both sides.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_pair_double_double
                && this.data.SequenceEqual(((vector_pair_double_double)other).data);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_pair_double_double l, vector_pair_double_double r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_pair_double_double l, vector_pair_double_double r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_pair_double_double as [[[x, y], ...]].
    /// </summary>
    public class xde_vector_pair_double_double : ISerializer<xde_types.vector_pair_double_double>
    {
        /// <summary>
        /// The size is multiplied from the first pair only when xde_pair_double_double.fixedSize
        /// holds, which depends on xde_double alone.
        /// </summary>
        public static int size(ref xde_types.vector_pair_double_double _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    if (xde_types.xde_pair_double_double.fixedSize)
                    {
                        xde_types.pair_double_double _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_pair_double_double.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            xde_types.pair_double_double _tmp = _value.data[i];
                            res += xde_types.xde_pair_double_double.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Each pair is written in list order at the running offset.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_pair_double_double value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_pair_double_double.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes the pairs into the existing list when there is one.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_pair_double_double _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // A missing list gets default pairs in every slot.
            if (_value.data == null)
            {
                _value.data = new XSMList<xde_types.pair_double_double>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_double_double.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_double_double.default_value();
                }
            }
            // Count follows the decoded length.
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_pair_double_double.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_pair_double_double default_value()
        {
            var res = new xde_types.vector_pair_double_double();
            res.data = new XSMList<xde_types.pair_double_double>();
            return res;
        }
        /// <summary>
        /// Always three random pairs.
        /// </summary>
        public static xde_types.vector_pair_double_double random_value()
        {
            var res = new xde_types.vector_pair_double_double();
            res.data = new XSMList<xde_types.pair_double_double>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_pair_double_double.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_pair_double_double value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<xde_types.pair_double_double>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_pair_double_double value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde_types.pair_double_double>>(src, ref value.data);
        }
        public xde_types.vector_pair_double_double DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a list of pair_int_string.
    /// </summary>
    public class vector_pair_int_string
    {
        public XSMList<xde_types.pair_int_string> data;

        /// <summary>
        /// Compares the pairs in order. The strings inside compare by value.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_pair_int_string
                && this.data.SequenceEqual(((vector_pair_int_string)other).data);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_pair_int_string l, vector_pair_int_string r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_pair_int_string l, vector_pair_int_string r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_pair_int_string as [[[i, s], ...]].
    /// </summary>
    public class xde_vector_pair_int_string : ISerializer<xde_types.vector_pair_int_string>
    {
        /// <summary>
        /// Unless xde_pair_int_string.fixedSize holds, which needs a fixed-size string encoding,
        /// each pair is measured, so strings of different lengths are counted one by one.
        /// </summary>
        public static int size(ref xde_types.vector_pair_int_string _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    if (xde_types.xde_pair_int_string.fixedSize)
                    {
                        xde_types.pair_int_string _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_pair_int_string.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            xde_types.pair_int_string _tmp = _value.data[i];
                            res += xde_types.xde_pair_int_string.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Each pair is written in list order.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_pair_int_string value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_pair_int_string.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes the pairs into existing slots, creating or growing the list first.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_pair_int_string _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // A missing list gets default pairs in every slot.
            if (_value.data == null)
            {
                _value.data = new XSMList<xde_types.pair_int_string>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_int_string.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_int_string.default_value();
                }
            }
            // Count follows the decoded length.
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_pair_int_string.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_pair_int_string default_value()
        {
            var res = new xde_types.vector_pair_int_string();
            res.data = new XSMList<xde_types.pair_int_string>();
            return res;
        }
        /// <summary>
        /// Always three random pairs.
        /// </summary>
        public static xde_types.vector_pair_int_string random_value()
        {
            var res = new xde_types.vector_pair_int_string();
            res.data = new XSMList<xde_types.pair_int_string>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_pair_int_string.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_pair_int_string value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<xde_types.pair_int_string>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_pair_int_string value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde_types.pair_int_string>>(src, ref value.data);
        }
        public xde_types.vector_pair_int_string DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a list of pair_string_double.
    /// </summary>
    public class vector_pair_string_double
    {
        public XSMList<xde_types.pair_string_double> data;

        /// <summary>
        /// Compares the pairs in order, with the strings by value and the doubles by double.Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_pair_string_double
                && this.data.SequenceEqual(((vector_pair_string_double)other).data);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_pair_string_double l, vector_pair_string_double r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_pair_string_double l, vector_pair_string_double r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_pair_string_double as [[[s, d], ...]].
    /// </summary>
    public class xde_vector_pair_string_double : ISerializer<xde_types.vector_pair_string_double>
    {
        /// <summary>
        /// Uses the first pair's size times Count only when xde_pair_string_double.fixedSize holds,
        /// and otherwise sums each pair.
        /// </summary>
        public static int size(ref xde_types.vector_pair_string_double _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    if (xde_types.xde_pair_string_double.fixedSize)
                    {
                        xde_types.pair_string_double _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_pair_string_double.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            xde_types.pair_string_double _tmp = _value.data[i];
                            res += xde_types.xde_pair_string_double.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Each pair is written in list order at offset + res.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_pair_string_double value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_pair_string_double.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes the pairs into the existing list when there is one.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_pair_string_double _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // A missing list gets default pairs in every slot.
            if (_value.data == null)
            {
                _value.data = new XSMList<xde_types.pair_string_double>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_string_double.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_string_double.default_value();
                }
            }
            // Count follows the decoded length.
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_pair_string_double.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_pair_string_double default_value()
        {
            var res = new xde_types.vector_pair_string_double();
            res.data = new XSMList<xde_types.pair_string_double>();
            return res;
        }
        /// <summary>
        /// Always three random pairs.
        /// </summary>
        public static xde_types.vector_pair_string_double random_value()
        {
            var res = new xde_types.vector_pair_string_double();
            res.data = new XSMList<xde_types.pair_string_double>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_pair_string_double.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_pair_string_double value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<xde_types.pair_string_double>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_pair_string_double value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde_types.pair_string_double>>(src, ref value.data);
        }
        public xde_types.vector_pair_string_double DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a list of pair_ref_double.
    /// </summary>
    public class vector_pair_ref_double
    {
        public XSMList<xde_types.pair_ref_double> data;

        /// <summary>
        /// Compares the pairs in order through pair_ref_double.Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_pair_ref_double
                && this.data.SequenceEqual(((vector_pair_ref_double)other).data);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_pair_ref_double l, vector_pair_ref_double r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_pair_ref_double l, vector_pair_ref_double r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_pair_ref_double as [[[r, d], ...]], with each first value going through
    /// xde_ref.
    /// </summary>
    public class xde_vector_pair_ref_double : ISerializer<xde_types.vector_pair_ref_double>
    {
        /// <summary>
        /// The shortcut depends on xde_pair_ref_double.fixedSize, which needs both xde_ref and
        /// xde_double to be fixed.
        /// </summary>
        public static int size(ref xde_types.vector_pair_ref_double _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    if (xde_types.xde_pair_ref_double.fixedSize)
                    {
                        xde_types.pair_ref_double _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_pair_ref_double.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            xde_types.pair_ref_double _tmp = _value.data[i];
                            res += xde_types.xde_pair_ref_double.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Each pair is written in list order.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_pair_ref_double value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_pair_ref_double.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes the pairs into the existing list when there is one.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_pair_ref_double _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // A missing list gets default pairs in every slot.
            if (_value.data == null)
            {
                _value.data = new XSMList<xde_types.pair_ref_double>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_ref_double.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_ref_double.default_value();
                }
            }
            // Count follows the decoded length.
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_pair_ref_double.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_pair_ref_double default_value()
        {
            var res = new xde_types.vector_pair_ref_double();
            res.data = new XSMList<xde_types.pair_ref_double>();
            return res;
        }
        /// <summary>
        /// Always three random pairs.
        /// </summary>
        public static xde_types.vector_pair_ref_double random_value()
        {
            var res = new xde_types.vector_pair_ref_double();
            res.data = new XSMList<xde_types.pair_ref_double>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_pair_ref_double.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_pair_ref_double value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<xde_types.pair_ref_double>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_pair_ref_double value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde_types.pair_ref_double>>(src, ref value.data);
        }
        public xde_types.vector_pair_ref_double DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a list of pair_int_Displacementd.
    /// </summary>
    public class vector_pair_int_Displacementd
    {
        public XSMList<xde_types.pair_int_Displacementd> data;

        /// <summary>
        /// Compares the pairs in order. Each displacement is compared through its own Equals.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_pair_int_Displacementd
                && this.data.SequenceEqual(((vector_pair_int_Displacementd)other).data);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_pair_int_Displacementd l, vector_pair_int_Displacementd r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_pair_int_Displacementd l, vector_pair_int_Displacementd r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_pair_int_Displacementd as [[[i, displacement], ...]].
    /// </summary>
    public class xde_vector_pair_int_Displacementd : ISerializer<xde_types.vector_pair_int_Displacementd>
    {
        /// <summary>
        /// The shortcut needs xde_pair_int_Displacementd.fixedSize, which depends on both xde_int
        /// and xde_displacementd.
        /// </summary>
        public static int size(ref xde_types.vector_pair_int_Displacementd _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    if (xde_types.xde_pair_int_Displacementd.fixedSize)
                    {
                        xde_types.pair_int_Displacementd _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_pair_int_Displacementd.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            xde_types.pair_int_Displacementd _tmp = _value.data[i];
                            res += xde_types.xde_pair_int_Displacementd.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Each pair is written in list order.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_pair_int_Displacementd value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_pair_int_Displacementd.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes the pairs into the existing list when there is one.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_pair_int_Displacementd _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // A missing list gets default pairs in every slot.
            if (_value.data == null)
            {
                _value.data = new XSMList<xde_types.pair_int_Displacementd>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_int_Displacementd.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_int_Displacementd.default_value();
                }
            }
            // Count follows the decoded length.
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_pair_int_Displacementd.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_pair_int_Displacementd default_value()
        {
            var res = new xde_types.vector_pair_int_Displacementd();
            res.data = new XSMList<xde_types.pair_int_Displacementd>();
            return res;
        }
        /// <summary>
        /// Always three random pairs.
        /// </summary>
        public static xde_types.vector_pair_int_Displacementd random_value()
        {
            var res = new xde_types.vector_pair_int_Displacementd();
            res.data = new XSMList<xde_types.pair_int_Displacementd>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_pair_int_Displacementd.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_pair_int_Displacementd value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<xde_types.pair_int_Displacementd>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_pair_int_Displacementd value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde_types.pair_int_Displacementd>>(src, ref value.data);
        }
        public xde_types.vector_pair_int_Displacementd DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// A string, which may be null, paired with a vector_double, giving a named list of doubles.
    /// </summary>
    public class pair_string_vector_double
    {
        public string first;
        public xde_types.vector_double second;

        /// <summary>
        /// Leaves second null. default_value instead fills it with an empty vector_double.
        /// </summary>
        public pair_string_vector_double() { }
        public pair_string_vector_double(string first, xde_types.vector_double second) { this.first = first; this.second = second; }

        /// <summary>
        /// The string compares by value, and the vector through vector_double.Equals, which
        /// compares the contents of its data lists.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is pair_string_vector_double
                && Equals(this.first, ((pair_string_vector_double)other).first)
                && Equals(this.second, ((pair_string_vector_double)other).second);
        }
        /// <summary>
        /// Calls second.GetHashCode directly, so second must be non-null when hashing.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.first == null ? 0 : this.first.GetHashCode()) ^ this.second.GetHashCode();
        }
        /// <summary>
        /// Null-aware equality over whole pairs.
        /// </summary>
        public static bool operator ==(pair_string_vector_double l, pair_string_vector_double r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(pair_string_vector_double l, pair_string_vector_double r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes pair_string_vector_double as [s, [[d0, d1, ...]]], with the vector's own one-field
    /// wrapper nested inside the pair.
    /// </summary>
    public class xde_pair_string_vector_double : ISerializer<xde_types.pair_string_vector_double>
    {
        /// <summary>
        /// The string's size plus the full nested size of the vector, wrapper header included.
        /// </summary>
        public static int size(ref xde_types.pair_string_vector_double _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_string.size(ref _value.first);
            res += xde_types.xde_vector_double.size(ref _value.second);
            return res;
        }
        /// <summary>
        /// Writes the string, then hands the vector to xde_vector_double.serialize, which writes
        /// its own headers.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.pair_string_vector_double value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_string.serialize(dest, value.first, offset + res);
            res += xde_types.xde_vector_double.serialize(dest, value.second, offset + res);
            return res;
        }
        /// <summary>
        /// A null second is created inside xde_vector_double.deserialize, so a default pair is not
        /// required.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.pair_string_vector_double _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_string.deserialize(src, ref _value.first, offset + res);
            res += xde_types.xde_vector_double.deserialize(src, ref _value.second, offset + res);
            return res;
        }
        /// <summary>
        /// Always false in practice, because xde_vector_double.fixedSize always returns false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_string.fixedSize) return false;
                if (!xde_types.xde_vector_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// An empty string default and an empty vector_double.
        /// </summary>
        public static xde_types.pair_string_vector_double default_value()
        {
            var res = new xde_types.pair_string_vector_double();
            res.first = xde_types.xde_string.default_value();
            res.second = xde_types.xde_vector_double.default_value();
            return res;
        }
        /// <summary>
        /// A random string and a vector of three random doubles.
        /// </summary>
        public static xde_types.pair_string_vector_double random_value()
        {
            var res = new xde_types.pair_string_vector_double();
            res.first = xde_types.xde_string.random_value();
            res.second = xde_types.xde_vector_double.random_value();
            return res;
        }
        /// <summary>
        /// Header of 2, then the string and the vector_double through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.pair_string_vector_double value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<string>(dest, value.first);
            Registry.Write<xde_types.vector_double>(dest, value.second);
        }
        /// <summary>
        /// value must be non-null; both fields are read by ref.
        /// </summary>
        public void Read(Stream src, ref xde_types.pair_string_vector_double value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<string>(src, ref value.first);
            Registry.Read<xde_types.vector_double>(src, ref value.second);
        }
        public xde_types.pair_string_vector_double DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a list of pair_string_vector_double.
    /// </summary>
    public class vector_pair_string_vector_double
    {
        public XSMList<xde_types.pair_string_vector_double> data;

        /// <summary>
        /// Compares the pairs in order. Each pair compares its string and the contents of its
        /// vector.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_pair_string_vector_double
                && this.data.SequenceEqual(((vector_pair_string_vector_double)other).data);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_pair_string_vector_double l, vector_pair_string_vector_double r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_pair_string_vector_double l, vector_pair_string_vector_double r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_pair_string_vector_double three levels deep: the wrapper, the list of pairs,
    /// and inside each pair a wrapped list of doubles.
    /// </summary>
    public class xde_vector_pair_string_vector_double : ISerializer<xde_types.vector_pair_string_vector_double>
    {
        /// <summary>
        /// Because xde_pair_string_vector_double.fixedSize is always false, the loop below is
        /// always taken and every pair is measured with its own vector length.
        /// </summary>
        public static int size(ref xde_types.vector_pair_string_vector_double _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    if (xde_types.xde_pair_string_vector_double.fixedSize)
                    {
                        xde_types.pair_string_vector_double _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_pair_string_vector_double.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            xde_types.pair_string_vector_double _tmp = _value.data[i];
                            res += xde_types.xde_pair_string_vector_double.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Each pair is written in list order. Its nested vector carries its own count.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_pair_string_vector_double value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_pair_string_vector_double.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes the pairs into the existing list, reusing each pair and its vector where a slot
        /// already holds one.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_pair_string_vector_double _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // A missing list gets default pairs, each with an empty vector_double.
            if (_value.data == null)
            {
                _value.data = new XSMList<xde_types.pair_string_vector_double>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_string_vector_double.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_pair_string_vector_double.default_value();
                }
            }
            // Count follows the decoded length before each pair is read by ref.
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_pair_string_vector_double.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_pair_string_vector_double default_value()
        {
            var res = new xde_types.vector_pair_string_vector_double();
            res.data = new XSMList<xde_types.pair_string_vector_double>();
            return res;
        }
        /// <summary>
        /// Always three random pairs, each holding three random doubles.
        /// </summary>
        public static xde_types.vector_pair_string_vector_double random_value()
        {
            var res = new xde_types.vector_pair_string_vector_double();
            res.data = new XSMList<xde_types.pair_string_vector_double>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_pair_string_vector_double.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_pair_string_vector_double value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<xde_types.pair_string_vector_double>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_pair_string_vector_double value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde_types.pair_string_vector_double>>(src, ref value.data);
        }
        public xde_types.vector_pair_string_vector_double DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a list of xde.unity.math.Displacementd, stored in a field named positions rather than
    /// data.
    /// </summary>
    public class vector_displacementd
    {
        public XSMList<xde.unity.math.Displacementd> positions;

        /// <summary>
        /// Compares the displacements in order. positions must be non-null on both sides.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_displacementd
                && this.positions.SequenceEqual(((vector_displacementd)other).positions);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.positions == null ? 0 : this.positions.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_displacementd l, vector_displacementd r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_displacementd l, vector_displacementd r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_displacementd as [[p0, p1, ...]], with each element handled by
    /// xde_displacementd.
    /// </summary>
    public class xde_vector_displacementd : ISerializer<xde_types.vector_displacementd>
    {
        /// <summary>
        /// Multiplies the first displacement's size by Count when xde_displacementd.fixedSize
        /// holds, and otherwise measures each one.
        /// </summary>
        public static int size(ref xde_types.vector_displacementd _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.positions != null)
            {
                res += xsm_headers.headerSize3(_value.positions.Count);
                if (_value.positions.Count > 0)
                {
                    if (xde_types.xde_displacementd.fixedSize)
                    {
                        xde.unity.math.Displacementd _tmp = _value.positions[0];
                        res += _value.positions.Count * xde_types.xde_displacementd.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.positions.Count; i++)
                        {
                            xde.unity.math.Displacementd _tmp = _value.positions[i];
                            res += xde_types.xde_displacementd.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Wrapper header, count, then each displacement in order.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_displacementd value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int positions_count = value.positions == null ? 0 : value.positions.Count;
            res += xsm_headers.serializeArrayHeader(dest, positions_count, offset + res);
            for (int i = 0; i < positions_count; i++)
            {
                res += xde_types.xde_displacementd.serialize(dest, value.positions[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes into the existing positions list when there is one.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_displacementd _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int positions_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref positions_count);
            // A missing list gets a default displacement in every slot.
            if (_value.positions == null)
            {
                _value.positions = new XSMList<xde.unity.math.Displacementd>(positions_count);
                for (int i = 0; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_displacementd.default_value();
                }
            }
            else if (_value.positions.Capacity < positions_count)
            {
                int prev = _value.positions.Capacity;
                _value.positions.Capacity = positions_count;
                for (int i = prev; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_displacementd.default_value();
                }
            }
            // Count follows the decoded length.
            _value.positions.Count = positions_count;
            for (int i = 0; i < positions_count; i++)
            {
                res += xde_types.xde_displacementd.deserialize(src, ref _value.positions.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_displacementd default_value()
        {
            var res = new xde_types.vector_displacementd();
            res.positions = new XSMList<xde.unity.math.Displacementd>();
            return res;
        }
        /// <summary>
        /// Always three random displacements.
        /// </summary>
        public static xde_types.vector_displacementd random_value()
        {
            var res = new xde_types.vector_displacementd();
            res.positions = new XSMList<xde.unity.math.Displacementd>(3);
            for (int i = 0; i < 3; i++) { res.positions.Add(xde_types.xde_displacementd.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_displacementd value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<xde.unity.math.Displacementd>>(dest, value.positions);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_displacementd value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde.unity.math.Displacementd>>(src, ref value.positions);
        }
        public xde_types.vector_displacementd DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a list of xde.unity.math.Displacement, handled by xde_displacementf.
    /// </summary>
    public class vector_displacementf
    {
        public XSMList<xde.unity.math.Displacement> positions;

        /// <summary>
        /// Compares the displacements in order. positions must be non-null on both sides.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_displacementf
                && this.positions.SequenceEqual(((vector_displacementf)other).positions);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.positions == null ? 0 : this.positions.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_displacementf l, vector_displacementf r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_displacementf l, vector_displacementf r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_displacementf as [[p0, p1, ...]], using xde_displacementf for each element.
    /// </summary>
    public class xde_vector_displacementf : ISerializer<xde_types.vector_displacementf>
    {
        /// <summary>
        /// Multiplies the first element's size by Count only when xde_displacementf.fixedSize
        /// holds.
        /// </summary>
        public static int size(ref xde_types.vector_displacementf _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.positions != null)
            {
                res += xsm_headers.headerSize3(_value.positions.Count);
                if (_value.positions.Count > 0)
                {
                    if (xde_types.xde_displacementf.fixedSize)
                    {
                        xde.unity.math.Displacement _tmp = _value.positions[0];
                        res += _value.positions.Count * xde_types.xde_displacementf.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.positions.Count; i++)
                        {
                            xde.unity.math.Displacement _tmp = _value.positions[i];
                            res += xde_types.xde_displacementf.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Wrapper header, count, then each displacement.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_displacementf value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int positions_count = value.positions == null ? 0 : value.positions.Count;
            res += xsm_headers.serializeArrayHeader(dest, positions_count, offset + res);
            for (int i = 0; i < positions_count; i++)
            {
                res += xde_types.xde_displacementf.serialize(dest, value.positions[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes into the existing positions list when there is one.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_displacementf _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int positions_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref positions_count);
            // A missing list gets default displacements in every slot.
            if (_value.positions == null)
            {
                _value.positions = new XSMList<xde.unity.math.Displacement>(positions_count);
                for (int i = 0; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_displacementf.default_value();
                }
            }
            else if (_value.positions.Capacity < positions_count)
            {
                int prev = _value.positions.Capacity;
                _value.positions.Capacity = positions_count;
                for (int i = prev; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_displacementf.default_value();
                }
            }
            // Count follows the decoded length.
            _value.positions.Count = positions_count;
            for (int i = 0; i < positions_count; i++)
            {
                res += xde_types.xde_displacementf.deserialize(src, ref _value.positions.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_displacementf default_value()
        {
            var res = new xde_types.vector_displacementf();
            res.positions = new XSMList<xde.unity.math.Displacement>();
            return res;
        }
        /// <summary>
        /// Always three random displacements.
        /// </summary>
        public static xde_types.vector_displacementf random_value()
        {
            var res = new xde_types.vector_displacementf();
            res.positions = new XSMList<xde.unity.math.Displacement>(3);
            for (int i = 0; i < 3; i++) { res.positions.Add(xde_types.xde_displacementf.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry as XSMList&lt;Displacement&gt;.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_displacementf value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<xde.unity.math.Displacement>>(dest, value.positions);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_displacementf value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde.unity.math.Displacement>>(src, ref value.positions);
        }
        public xde_types.vector_displacementf DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a list of xde.unity.math.Vector3d points.
    /// </summary>
    public class vector_vector3d
    {
        public XSMList<xde.unity.math.Vector3d> positions;

        /// <summary>
        /// Compares the points in order. positions must be non-null on both sides.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_vector3d
                && this.positions.SequenceEqual(((vector_vector3d)other).positions);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.positions == null ? 0 : this.positions.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_vector3d l, vector_vector3d r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_vector3d l, vector_vector3d r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_vector3d as [[v0, v1, ...]], with each point handled by xde_vector3d, the
    /// same encoder mesh_batch uses for vertices.
    /// </summary>
    public class xde_vector_vector3d : ISerializer<xde_types.vector_vector3d>
    {
        /// <summary>
        /// Multiplies the first point's size by Count when xde_vector3d.fixedSize holds.
        /// </summary>
        public static int size(ref xde_types.vector_vector3d _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.positions != null)
            {
                res += xsm_headers.headerSize3(_value.positions.Count);
                if (_value.positions.Count > 0)
                {
                    if (xde_types.xde_vector3d.fixedSize)
                    {
                        xde.unity.math.Vector3d _tmp = _value.positions[0];
                        res += _value.positions.Count * xde_types.xde_vector3d.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.positions.Count; i++)
                        {
                            xde.unity.math.Vector3d _tmp = _value.positions[i];
                            res += xde_types.xde_vector3d.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Wrapper header, count, then each point.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_vector3d value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int positions_count = value.positions == null ? 0 : value.positions.Count;
            res += xsm_headers.serializeArrayHeader(dest, positions_count, offset + res);
            for (int i = 0; i < positions_count; i++)
            {
                res += xde_types.xde_vector3d.serialize(dest, value.positions[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes into the existing positions list when there is one.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_vector3d _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int positions_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref positions_count);
            // A missing list gets default points in every slot.
            if (_value.positions == null)
            {
                _value.positions = new XSMList<xde.unity.math.Vector3d>(positions_count);
                for (int i = 0; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_vector3d.default_value();
                }
            }
            else if (_value.positions.Capacity < positions_count)
            {
                int prev = _value.positions.Capacity;
                _value.positions.Capacity = positions_count;
                for (int i = prev; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_vector3d.default_value();
                }
            }
            // Count follows the decoded length.
            _value.positions.Count = positions_count;
            for (int i = 0; i < positions_count; i++)
            {
                res += xde_types.xde_vector3d.deserialize(src, ref _value.positions.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_vector3d default_value()
        {
            var res = new xde_types.vector_vector3d();
            res.positions = new XSMList<xde.unity.math.Vector3d>();
            return res;
        }
        /// <summary>
        /// Always three random points.
        /// </summary>
        public static xde_types.vector_vector3d random_value()
        {
            var res = new xde_types.vector_vector3d();
            res.positions = new XSMList<xde.unity.math.Vector3d>(3);
            for (int i = 0; i < 3; i++) { res.positions.Add(xde_types.xde_vector3d.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_vector3d value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<xde.unity.math.Vector3d>>(dest, value.positions);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_vector3d value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde.unity.math.Vector3d>>(src, ref value.positions);
        }
        public xde_types.vector_vector3d DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a list of UnityEngine.Vector3.
    /// </summary>
    public class vector_vector3f
    {
        public XSMList<UnityEngine.Vector3> positions;

        /// <summary>
        /// SequenceEqual compares the vectors with Vector3's Equals through the default comparer,
        /// never with Vector3's == operator.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_vector3f
                && this.positions.SequenceEqual(((vector_vector3f)other).positions);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.positions == null ? 0 : this.positions.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_vector3f l, vector_vector3f r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_vector3f l, vector_vector3f r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_vector3f as [[v0, v1, ...]], with each vector handled by xde_vector3f.
    /// </summary>
    public class xde_vector_vector3f : ISerializer<xde_types.vector_vector3f>
    {
        /// <summary>
        /// Multiplies the first vector's size by Count when xde_vector3f.fixedSize holds.
        /// </summary>
        public static int size(ref xde_types.vector_vector3f _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.positions != null)
            {
                res += xsm_headers.headerSize3(_value.positions.Count);
                if (_value.positions.Count > 0)
                {
                    if (xde_types.xde_vector3f.fixedSize)
                    {
                        UnityEngine.Vector3 _tmp = _value.positions[0];
                        res += _value.positions.Count * xde_types.xde_vector3f.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.positions.Count; i++)
                        {
                            UnityEngine.Vector3 _tmp = _value.positions[i];
                            res += xde_types.xde_vector3f.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Wrapper header, count, then each vector.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_vector3f value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int positions_count = value.positions == null ? 0 : value.positions.Count;
            res += xsm_headers.serializeArrayHeader(dest, positions_count, offset + res);
            for (int i = 0; i < positions_count; i++)
            {
                res += xde_types.xde_vector3f.serialize(dest, value.positions[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes into the existing positions list when there is one.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_vector3f _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int positions_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref positions_count);
            // A missing list gets default vectors in every slot.
            if (_value.positions == null)
            {
                _value.positions = new XSMList<UnityEngine.Vector3>(positions_count);
                for (int i = 0; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_vector3f.default_value();
                }
            }
            else if (_value.positions.Capacity < positions_count)
            {
                int prev = _value.positions.Capacity;
                _value.positions.Capacity = positions_count;
                for (int i = prev; i < positions_count; i++)
                {
                    _value.positions[i] = xde_types.xde_vector3f.default_value();
                }
            }
            // Count follows the decoded length.
            _value.positions.Count = positions_count;
            for (int i = 0; i < positions_count; i++)
            {
                res += xde_types.xde_vector3f.deserialize(src, ref _value.positions.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_vector3f default_value()
        {
            var res = new xde_types.vector_vector3f();
            res.positions = new XSMList<UnityEngine.Vector3>();
            return res;
        }
        /// <summary>
        /// Always three random vectors.
        /// </summary>
        public static xde_types.vector_vector3f random_value()
        {
            var res = new xde_types.vector_vector3f();
            res.positions = new XSMList<UnityEngine.Vector3>(3);
            for (int i = 0; i < 3; i++) { res.positions.Add(xde_types.xde_vector3f.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry as
        /// XSMList&lt;UnityEngine.Vector3&gt;.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_vector3f value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<UnityEngine.Vector3>>(dest, value.positions);
        }
        /// <summary>
        /// value must be non-null.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_vector3f value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<UnityEngine.Vector3>>(src, ref value.positions);
        }
        public xde_types.vector_vector3f DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Statistics of the last simulation frame the server published (times in ms).
    /// </summary>
    public class frame_stats
    {
        /// <summary>
        /// Nine fields, encoded in the order they are declared. Adding, removing or reordering a
        /// field means changing size, serialize, deserialize, Write, Read and the header count 9
        /// together.
        /// </summary>
        public int num_integration_steps;
        public int integration_status;
        public float subscribe_time;
        public float integrate_time;
        public float publish_time;
        public float wait_time;
        public int frame_size;
        public float client_mbps;
        public int num_runtime_operations;

        /// <summary>
        /// All nine fields must match. The floats compare with float.Equals, so NaN timings match
        /// each other.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is frame_stats
                && Equals(this.num_integration_steps, ((frame_stats)other).num_integration_steps)
                && Equals(this.integration_status, ((frame_stats)other).integration_status)
                && Equals(this.subscribe_time, ((frame_stats)other).subscribe_time)
                && Equals(this.integrate_time, ((frame_stats)other).integrate_time)
                && Equals(this.publish_time, ((frame_stats)other).publish_time)
                && Equals(this.wait_time, ((frame_stats)other).wait_time)
                && Equals(this.frame_size, ((frame_stats)other).frame_size)
                && Equals(this.client_mbps, ((frame_stats)other).client_mbps)
                && Equals(this.num_runtime_operations, ((frame_stats)other).num_runtime_operations);
        }
        /// <summary>
        /// XOR of nine field hashes, so equal stats always share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ this.num_integration_steps.GetHashCode() ^ this.integration_status.GetHashCode() ^ this.subscribe_time.GetHashCode() ^ this.integrate_time.GetHashCode() ^ this.publish_time.GetHashCode() ^ this.wait_time.GetHashCode() ^ this.frame_size.GetHashCode() ^ this.client_mbps.GetHashCode() ^ this.num_runtime_operations.GetHashCode();
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(frame_stats l, frame_stats r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(frame_stats l, frame_stats r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes frame_stats as a nine-element array of ints and floats, with no nested arrays.
    /// </summary>
    public class xde_frame_stats : ISerializer<xde_types.frame_stats>
    {
        /// <summary>
        /// Header for 9 plus four int sizes and five float sizes, taken in declaration order.
        /// </summary>
        public static int size(ref xde_types.frame_stats _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(9);
            res += xde_types.xde_int.size(ref _value.num_integration_steps);
            res += xde_types.xde_int.size(ref _value.integration_status);
            res += xde_types.xde_float.size(ref _value.subscribe_time);
            res += xde_types.xde_float.size(ref _value.integrate_time);
            res += xde_types.xde_float.size(ref _value.publish_time);
            res += xde_types.xde_float.size(ref _value.wait_time);
            res += xde_types.xde_int.size(ref _value.frame_size);
            res += xde_types.xde_float.size(ref _value.client_mbps);
            res += xde_types.xde_int.size(ref _value.num_runtime_operations);
            return res;
        }
        /// <summary>
        /// Writes the nine fields in declaration order. A reader depends on that order alone,
        /// because no field names are written.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.frame_stats value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 9, offset + res);
            res += xde_types.xde_int.serialize(dest, value.num_integration_steps, offset + res);
            res += xde_types.xde_int.serialize(dest, value.integration_status, offset + res);
            res += xde_types.xde_float.serialize(dest, value.subscribe_time, offset + res);
            res += xde_types.xde_float.serialize(dest, value.integrate_time, offset + res);
            res += xde_types.xde_float.serialize(dest, value.publish_time, offset + res);
            res += xde_types.xde_float.serialize(dest, value.wait_time, offset + res);
            res += xde_types.xde_int.serialize(dest, value.frame_size, offset + res);
            res += xde_types.xde_float.serialize(dest, value.client_mbps, offset + res);
            res += xde_types.xde_int.serialize(dest, value.num_runtime_operations, offset + res);
            return res;
        }
        /// <summary>
        /// Reads the nine fields back by position. A stream written with fields in another order
        /// would fill the wrong fields without any error here.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.frame_stats _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_int.deserialize(src, ref _value.num_integration_steps, offset + res);
            res += xde_types.xde_int.deserialize(src, ref _value.integration_status, offset + res);
            res += xde_types.xde_float.deserialize(src, ref _value.subscribe_time, offset + res);
            res += xde_types.xde_float.deserialize(src, ref _value.integrate_time, offset + res);
            res += xde_types.xde_float.deserialize(src, ref _value.publish_time, offset + res);
            res += xde_types.xde_float.deserialize(src, ref _value.wait_time, offset + res);
            res += xde_types.xde_int.deserialize(src, ref _value.frame_size, offset + res);
            res += xde_types.xde_float.deserialize(src, ref _value.client_mbps, offset + res);
            res += xde_types.xde_int.deserialize(src, ref _value.num_runtime_operations, offset + res);
            return res;
        }
        /// <summary>
        /// True only if both xde_int and xde_float report fixed sizes.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_int.fixedSize) return false;
                if (!xde_types.xde_int.fixedSize) return false;
                if (!xde_types.xde_float.fixedSize) return false;
                if (!xde_types.xde_float.fixedSize) return false;
                if (!xde_types.xde_float.fixedSize) return false;
                if (!xde_types.xde_float.fixedSize) return false;
                if (!xde_types.xde_int.fixedSize) return false;
                if (!xde_types.xde_float.fixedSize) return false;
                if (!xde_types.xde_int.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Every field from its encoder's default_value.
        /// </summary>
        public static xde_types.frame_stats default_value()
        {
            var res = new xde_types.frame_stats();
            res.num_integration_steps = xde_types.xde_int.default_value();
            res.integration_status = xde_types.xde_int.default_value();
            res.subscribe_time = xde_types.xde_float.default_value();
            res.integrate_time = xde_types.xde_float.default_value();
            res.publish_time = xde_types.xde_float.default_value();
            res.wait_time = xde_types.xde_float.default_value();
            res.frame_size = xde_types.xde_int.default_value();
            res.client_mbps = xde_types.xde_float.default_value();
            res.num_runtime_operations = xde_types.xde_int.default_value();
            return res;
        }
        /// <summary>
        /// Every field is random and independent of the others.
        /// </summary>
        public static xde_types.frame_stats random_value()
        {
            var res = new xde_types.frame_stats();
            res.num_integration_steps = xde_types.xde_int.random_value();
            res.integration_status = xde_types.xde_int.random_value();
            res.subscribe_time = xde_types.xde_float.random_value();
            res.integrate_time = xde_types.xde_float.random_value();
            res.publish_time = xde_types.xde_float.random_value();
            res.wait_time = xde_types.xde_float.random_value();
            res.frame_size = xde_types.xde_int.random_value();
            res.client_mbps = xde_types.xde_float.random_value();
            res.num_runtime_operations = xde_types.xde_int.random_value();
            return res;
        }
        /// <summary>
        /// Header of 9, then the fields through Registry, in the same order as serialize.
        /// </summary>
        public void Write(Stream dest, xde_types.frame_stats value)
        {
            xsm_headers.WriteArrayHeader(9, dest);
            Registry.Write<int>(dest, value.num_integration_steps);
            Registry.Write<int>(dest, value.integration_status);
            Registry.Write<float>(dest, value.subscribe_time);
            Registry.Write<float>(dest, value.integrate_time);
            Registry.Write<float>(dest, value.publish_time);
            Registry.Write<float>(dest, value.wait_time);
            Registry.Write<int>(dest, value.frame_size);
            Registry.Write<float>(dest, value.client_mbps);
            Registry.Write<int>(dest, value.num_runtime_operations);
        }
        /// <summary>
        /// value must be non-null; each field is read by ref.
        /// </summary>
        public void Read(Stream src, ref xde_types.frame_stats value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<int>(src, ref value.num_integration_steps);
            Registry.Read<int>(src, ref value.integration_status);
            Registry.Read<float>(src, ref value.subscribe_time);
            Registry.Read<float>(src, ref value.integrate_time);
            Registry.Read<float>(src, ref value.publish_time);
            Registry.Read<float>(src, ref value.wait_time);
            Registry.Read<int>(src, ref value.frame_size);
            Registry.Read<float>(src, ref value.client_mbps);
            Registry.Read<int>(src, ref value.num_runtime_operations);
        }
        public xde_types.frame_stats DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// One position sensor sample (its fields are not read by the code).
    /// </summary>
    public class position_sensor_data
    {

        /// <summary>
        /// Any two position_sensor_data instances are equal, because the type has no fields to
        /// compare.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is position_sensor_data;
        }
        /// <summary>
        /// A constant 0, which keeps the hash consistent with Equals, since every instance equals
        /// every other.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
        /// <summary>
        /// Null-aware equality. Two non-null instances are always equal.
        /// </summary>
        public static bool operator ==(position_sensor_data l, position_sensor_data r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(position_sensor_data l, position_sensor_data r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes position_sensor_data as an empty array: only a header with count 0.
    /// </summary>
    public class xde_position_sensor_data : ISerializer<xde_types.position_sensor_data>
    {
        /// <summary>
        /// Just headerSize3(0). _value is never read, so a null argument sizes the same.
        /// </summary>
        public static int size(ref xde_types.position_sensor_data _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(0);
            return res;
        }
        /// <summary>
        /// Writes only the empty header; value is never read.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.position_sensor_data value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 0, offset + res);
            return res;
        }
        /// <summary>
        /// Creates an instance when _value is null and consumes only the header.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.position_sensor_data _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            return res;
        }
        /// <summary>
        /// Always true, because the encoding is the same empty header every time.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// A new empty instance.
        /// </summary>
        public static xde_types.position_sensor_data default_value()
        {
            return new xde_types.position_sensor_data();
        }
        /// <summary>
        /// Identical to default_value, because there is nothing to randomize.
        /// </summary>
        public static xde_types.position_sensor_data random_value()
        {
            return new xde_types.position_sensor_data();
        }
        /// <summary>
        /// Writes only a header with count 0.
        /// </summary>
        public void Write(Stream dest, xde_types.position_sensor_data value)
        {
            xsm_headers.WriteArrayHeader(0, dest);
        }
        /// <summary>
        /// Reads and discards the header. value is left unchanged.
        /// </summary>
        public void Read(Stream src, ref xde_types.position_sensor_data value)
        {
            xsm_headers.ReadArrayHeader(src);
        }
        public xde_types.position_sensor_data DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Wraps a list of position_sensor_data.
    /// </summary>
    public class vector_position_sensor_data
    {
        public XSMList<xde_types.position_sensor_data> data;

        /// <summary>
        /// Two lists are equal when they have the same length, because all elements are equal to
        /// one another.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is vector_position_sensor_data
                && this.data.SequenceEqual(((vector_position_sensor_data)other).data);
        }
        /// <summary>
        /// The list's own hash, or 0 for a null list.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (this.data == null ? 0 : this.data.GetHashCode());
        }
        /// <summary>
        /// Null-aware equality.
        /// </summary>
        public static bool operator ==(vector_position_sensor_data l, vector_position_sensor_data r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.Equals(r);
        }
        public static bool operator !=(vector_position_sensor_data l, vector_position_sensor_data r)
        {
            return !(l==r);
        }
    }

    /// <summary>
    /// Encodes vector_position_sensor_data as [[[], [], ...]]: the wrapper, the count, then one
    /// empty array per element.
    /// </summary>
    public class xde_vector_position_sensor_data : ISerializer<xde_types.vector_position_sensor_data>
    {
        /// <summary>
        /// With 5 elements the list costs headerSize3(1), headerSize3(5) and 5 times
        /// headerSize3(0).
        /// </summary>
        public static int size(ref xde_types.vector_position_sensor_data _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(1);
            if (_value.data != null)
            {
                res += xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count > 0)
                {
                    // Always taken, because xde_position_sensor_data.fixedSize is true. A null
                    // first element is allowed, since its size ignores the argument.
                    if (xde_types.xde_position_sensor_data.fixedSize)
                    {
                        xde_types.position_sensor_data _tmp = _value.data[0];
                        res += _value.data.Count * xde_types.xde_position_sensor_data.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.data.Count; i++)
                        {
                            xde_types.position_sensor_data _tmp = _value.data[i];
                            res += xde_types.xde_position_sensor_data.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Each element adds one empty header, so the bytes written depend only on the count.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.vector_position_sensor_data value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            // A null list is written as a zero count.
            int data_count = value.data == null ? 0 : value.data.Count;
            res += xsm_headers.serializeArrayHeader(dest, data_count, offset + res);
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_position_sensor_data.serialize(dest, value.data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Decodes into the existing list when there is one. Each element read creates an instance
        /// when its slot is null.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.vector_position_sensor_data _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            int data_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref data_count);
            // A missing list gets a fresh instance in every slot.
            if (_value.data == null)
            {
                _value.data = new XSMList<xde_types.position_sensor_data>(data_count);
                for (int i = 0; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_position_sensor_data.default_value();
                }
            }
            else if (_value.data.Capacity < data_count)
            {
                int prev = _value.data.Capacity;
                _value.data.Capacity = data_count;
                for (int i = prev; i < data_count; i++)
                {
                    _value.data[i] = xde_types.xde_position_sensor_data.default_value();
                }
            }
            // Count follows the decoded length.
            _value.data.Count = data_count;
            for (int i = 0; i < data_count; i++)
            {
                res += xde_types.xde_position_sensor_data.deserialize(src, ref _value.data.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false, because the element count varies even though each element is fixed.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty, non-null list.
        /// </summary>
        public static xde_types.vector_position_sensor_data default_value()
        {
            var res = new xde_types.vector_position_sensor_data();
            res.data = new XSMList<xde_types.position_sensor_data>();
            return res;
        }
        /// <summary>
        /// Always three instances, which are equal to one another.
        /// </summary>
        public static xde_types.vector_position_sensor_data random_value()
        {
            var res = new xde_types.vector_position_sensor_data();
            res.data = new XSMList<xde_types.position_sensor_data>(3);
            for (int i = 0; i < 3; i++) { res.data.Add(xde_types.xde_position_sensor_data.random_value()); }
            return res;
        }
        /// <summary>
        /// Wrapper header of 1, then the list through Registry.
        /// </summary>
        public void Write(Stream dest, xde_types.vector_position_sensor_data value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<xde_types.position_sensor_data>>(dest, value.data);
        }
        /// <summary>
        /// value must be non-null; data is read by ref.
        /// </summary>
        public void Read(Stream src, ref xde_types.vector_position_sensor_data value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<xde_types.position_sensor_data>>(src, ref value.data);
        }
        public xde_types.vector_position_sensor_data DefaultValue() { return default_value(); }
    }

}
