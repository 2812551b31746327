// A plain stand-in for one EZ-Zone controller on the bus: a small table of classes, instances and
// members, answering each Watbus request ADU (01 function …) with its reply (02 function …).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceStandIn
{
    /// <summary>
    /// One controller at a zone (bus address zone + 15). Values written are kept and read back.
    /// Errors: an unknown function, class, instance, page or menu, a value out of range or a
    /// read-only member gets an exception reply 02 (function | 0x80) code; a member missing from a
    /// known class reads as representation FF (member read error) where a reply lists values.
    /// </summary>
    internal class StandInDevice
    {
        #region Constants
        private const byte UnsupportedFunction = 1;
        private const byte UnknownAddress = 2;
        private const byte BadValue = 3;
        private const byte ReadOnly = 4;

        private const byte U8 = 0x01, S8 = 0x02, U16 = 0x03, S16 = 0x04, U32 = 0x05, S32 = 0x06;
        private const byte Enum = 0x07, Float = 0x08, Text = 0x09, Cmi = 0x0C, Ints = 0x14, ReadError = 0xFF;
        private const byte RO = 1, RW = 3;
        #endregion

        #region Nested types
        private class Member
        {
            internal int Id, NameId;
            internal byte Rep, Access, Security, Presentation;
            internal double Min, Max;
            internal bool Temperature;
            internal byte[] Enums;
            internal object Value;

            internal Member(int id, int nameId, byte rep, byte access, double min, double max, object value)
            {
                Id = id;
                NameId = nameId;
                Rep = rep;
                Access = access;
                Min = min;
                Max = max;
                Value = value;
            }
        }

        private class ClassDef
        {
            internal int Id, NameId;
            internal int[] Instances;
            internal Member[] Members;
        }

        private class StandInError : Exception
        {
            internal byte Code;

            internal StandInError(byte code)
            {
                Code = code;
            }
        }
        #endregion

        #region Fields
        private readonly int[] functions;
        private readonly ClassDef[] classes;
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        // UI structure: pages (page, nameHi, nameLo, security); menus of each page (menu, nameHi,
        // nameLo, security, instance count, instances, or FF start end for a range); the
        // elements of each menu as class then members, for the requested menu instance.
        private static readonly byte[] Pages = { 2, 1, 0x01, 0x01, 0, 2, 0x01, 0x02, 1 };
        private static readonly Dictionary<int, byte[]> MenusOfPage = new Dictionary<int, byte[]>
        {
            { 1, new byte[] { 2, 1, 0x02, 0x01, 0, 2, 1, 2, 2, 0x02, 0x02, 0, 0xFF, 1, 1 } },
            { 2, new byte[] { 1, 3, 0x02, 0x03, 1, 1, 1 } },
        };
        private static readonly Dictionary<int, int[]> ElementsOfMenu = new Dictionary<int, int[]>
        {
            { 1, new[] { 4, 1, 2, 3 } },
            { 2, new[] { 7, 1, 2 } },
            { 3, new[] { 1, 11, 9 } },
            { 4, new[] { 7 } },
        };
        #endregion

        #region Constructors
        private StandInDevice(int zone, int serialNumber, string partNumber, string name, int[] functions)
        {
            Zone = zone;
            this.functions = functions;
            classes = new[]
            {
                new ClassDef { Id = 1, NameId = 0x0001, Instances = new[] { 1 }, Members = new[]
                {
                    new Member(1, 0x0101, U16, RO, 0, 65535, 0x0234L),          // hardware id
                    new Member(2, 0x0102, U16, RO, 0, 65535, 0x0105L),          // firmware id
                    new Member(3, 0x0103, U8, RO, 0, 255, 7L),                  // release
                    new Member(4, 0x0104, U8, RO, 0, 255, 0L),                  // prototype
                    new Member(5, 0x0105, U16, RO, 0, 65535, 1234L),            // build
                    new Member(7, 0x0107, U32, RO, 0, 4294967295, (long)serialNumber),
                    new Member(8, 0x0108, U32, RO, 0, 4294967295, 2417L),       // date code
                    new Member(9, 0x0109, Text, RO, 0, 31, partNumber),
                    new Member(11, 0x010B, Text, RW, 0, 31, name),
                    new Member(16, 0x0110, U8, RO, 0, 255, 0x8AL),              // 8A: device OK
                    new Member(17, 0x0111, Text, RO, 0, 31, "A"),               // revision
                } },
                new ClassDef { Id = 4, NameId = 0x0004, Instances = new[] { 1, 2 }, Members = new[]
                {
                    new Member(1, 0x0401, Float, RO, -328, 2500, 77f) { Temperature = true, Presentation = 1 },
                    new Member(2, 0x0402, Enum, RW, 11, 113, 95L) { Enums = new byte[] { 11, 95, 113 } },
                    new Member(3, 0x0403, S16, RW, -1999, 9999, 0L),
                    new Member(4, 0x0404, S8, RW, -60, 60, -5L),
                    new Member(5, 0x0405, S32, RW, int.MinValue, int.MaxValue, -100000L),
                    new Member(6, 0x0406, Cmi, RW, 0, 255, new byte[] { 7, 1, 1 }),
                    new Member(7, 0x0407, Ints, RW, 0, 8, new List<int> { 10, 500 }),
                } },
                new ClassDef { Id = 7, NameId = 0x0007, Instances = new[] { 1 }, Members = new[]
                {
                    new Member(1, 0x0701, Float, RW, 32, 1500, 212f) { Temperature = true, Presentation = 1, Security = 1 },
                    new Member(2, 0x0702, U8, RW, 0, 100, 0L),
                    new Member(3, 0x0703, U16, RW, 0, 9999, 100L),
                    new Member(4, 0x0704, U32, RW, 0, 4294967295, 3600L),
                } },
            };
            foreach (ClassDef c in classes)
            {
                foreach (int instance in c.Instances)
                {
                    foreach (Member m in c.Members)
                    {
                        values[Key(c.Id, instance, m.Id)] = m.Value is List<int> ? new List<int>((List<int>)m.Value) : m.Value;
                    }
                }
            }
        }
        #endregion

        #region Properties
        internal int Zone { get; private set; }

        internal int Address
        {
            get { return Zone + 15; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The two controllers on the bus: zone 1 supports every function; zone 2 lacks consumer
        /// data (23) and the multiple reads (29, 30).
        /// </summary>
        internal static List<StandInDevice> CreateDevices()
        {
            int[] all = { 1, 2, 3, 4, 5, 9, 10, 13, 19, 20, 21, 23, 25, 26, 29, 30 };
            return new List<StandInDevice>
            {
                new StandInDevice(1, 100001, "PM6C1CA-AAAAAAA", "Controller 1", all),
                new StandInDevice(2, 100002, "PM3R1CA-AAAAAAA", "Controller 2", all.Where(f => f != 23 && f != 29 && f != 30).ToArray()),
            };
        }

        /// <summary>
        /// Answers one request ADU; null means no reply (a reset, or not a request).
        /// </summary>
        internal byte[] Handle(byte[] a, List<StandInDevice> bus)
        {
            if (a.Length >= 2 && a[0] == 0x03 && a[1] == 0xEF)
            {
                return null;    // restart: nothing to answer, values are kept
            }
            if (a.Length < 2 || a[0] != 0x01)
            {
                return null;
            }
            byte fn = a[1];
            List<byte> r = new List<byte> { 0x02, fn };
            try
            {
                if (!functions.Contains(fn))
                {
                    throw new StandInError(UnsupportedFunction);
                }
                switch (fn)
                {
                    case 0x01:
                        r.AddRange(new byte[] { 1, 4, a[2] });
                        break;
                    case 0x02:
                        Discovery(a, r);
                        break;
                    case 0x03:
                    case 0x13:
                        r.AddRange(new[] { a[2], a[3], a[4], a[5] });
                        if (a[2] == 0x02)
                        {
                            AllAttributes(r, a[3], a[4], a[5], fn == 0x13);
                        }
                        else
                        {
                            EncodeValue(r, a[3], a[5], a[4], fn == 0x13);
                        }
                        break;
                    case 0x04:
                    case 0x14:
                        SetValue(a, r, fn == 0x14, bus);
                        break;
                    case 0x05:
                    case 0x15:
                    case 0x0A:
                    case 0x1A:
                        ClassValues(a, r, fn == 0x15 || fn == 0x1A, fn == 0x0A || fn == 0x1A);
                        break;
                    case 0x09:
                    case 0x19:
                        int p = 3;
                        r.Add(a[2]);
                        for (int i = 0; i < a[2]; i++)
                        {
                            byte[] cmi = { a[p], a[p + 1], a[p + 2] };
                            p += 3;
                            r.AddRange(cmi);
                            Write(r, a, ref p, cmi[0], cmi[2], cmi[1], fn == 0x19);
                        }
                        break;
                    case 0x1D:
                    case 0x1E:
                        RandomAttributes(a, r, fn == 0x1E);
                        break;
                    case 0x0D:
                        UserInterface(a, r);
                        break;
                    case 0x17:
                        ConsumerData(a, r);
                        break;
                    default:
                        throw new StandInError(UnsupportedFunction);
                }
            }
            catch (StandInError e)
            {
                return new byte[] { 0x02, (byte)(fn | 0x80), e.Code };
            }
            catch (IndexOutOfRangeException)
            {
                return new byte[] { 0x02, (byte)(fn | 0x80), BadValue };
            }
            return r.ToArray();
        }

        /// <summary>
        /// 01 02 sub …: function codes, classes, instances, members, class name, member attribute.
        /// </summary>
        private void Discovery(byte[] a, List<byte> r)
        {
            r.Add(a[2]);
            switch (a[2])
            {
                case 1:
                    AddList(r, functions);
                    break;
                case 2:
                    AddList(r, classes.Select(c => c.Id));
                    break;
                case 3:
                    r.Add(a[3]);
                    AddList(r, FindClass(a[3], 0).Instances);
                    break;
                case 4:
                    r.Add(a[3]);
                    AddList(r, FindClass(a[3], 0).Members.Select(m => m.Id));
                    break;
                case 5:
                    r.Add(a[3]);
                    AddWord(r, FindClass(a[3], 0).NameId);
                    break;
                case 6:
                    r.AddRange(new[] { a[4], a[5], a[6] });
                    AllAttributes(r, a[4], a[5], a[6], false);
                    break;
                default:
                    throw new StandInError(UnsupportedFunction);
            }
        }

        /// <summary>
        /// After cls mem inst: name, representation, access, security, active, presentation, then
        /// maximum, minimum and value, and for an enumeration 07 n entries.
        /// </summary>
        private void AllAttributes(List<byte> r, int classId, int memberId, int instance, bool celsius)
        {
            Member m = FindMember(FindClass(classId, instance), memberId);
            AddWord(r, m.NameId);
            r.AddRange(new byte[] { m.Rep, m.Access, m.Security, 1, m.Presentation });
            EncodeLimit(r, m, m.Max, celsius);
            EncodeLimit(r, m, m.Min, celsius);
            EncodeValue(r, classId, instance, memberId, celsius);
            if (m.Rep == Enum)
            {
                r.Add(Enum);
                AddList(r, m.Enums.Select(e => (int)e));
            }
        }

        /// <summary>
        /// 01 04 cls mem inst rep value; class 0x11 member 1 instance 1 is the zone change.
        /// </summary>
        private void SetValue(byte[] a, List<byte> r, bool celsius, List<StandInDevice> bus)
        {
            if (a[2] == 0x11 && a[3] == 1 && a[4] == 1 && a[5] == U8)
            {
                if (a[6] < 1 || bus.Any(d => d.Zone == a[6]))
                {
                    throw new StandInError(BadValue);
                }
                r.AddRange(a.Skip(2).Take(5));
                Zone = a[6];
                return;
            }
            r.AddRange(new[] { a[2], a[3], a[4] });
            FindMember(FindClass(a[2], a[4]), a[3]);
            int p = 5;
            Write(r, a, ref p, a[2], a[4], a[3], celsius);
        }

        /// <summary>
        /// Get class (01 05 cls inst) and set class (01 0A cls inst n (mid rep value)…): both
        /// answer cls inst n (mid rep value)…, a refused write reading back as mid FF.
        /// </summary>
        private void ClassValues(byte[] a, List<byte> r, bool celsius, bool write)
        {
            ClassDef c = FindClass(a[2], a[3]);
            r.AddRange(new[] { a[2], a[3] });
            if (write)
            {
                r.Add(a[4]);
                int p = 5;
                for (int i = 0; i < a[4]; i++)
                {
                    byte memberId = a[p++];
                    r.Add(memberId);
                    Write(r, a, ref p, c.Id, a[3], memberId, celsius);
                }
                return;
            }
            r.Add((byte)c.Members.Length);
            foreach (Member m in c.Members)
            {
                r.Add((byte)m.Id);
                EncodeValue(r, c.Id, a[3], m.Id, celsius);
            }
        }

        /// <summary>
        /// 01 1D na attr… nm (cls mem inst)…: answers na attr… nm, then per member cls mem inst
        /// and one field per attribute in the request's order.
        /// </summary>
        private void RandomAttributes(byte[] a, List<byte> r, bool celsius)
        {
            int na = a[2];
            int nm = a[3 + na];
            r.AddRange(a.Skip(2).Take(na + 2));
            for (int i = 0, p = 4 + na; i < nm; i++, p += 3)
            {
                r.AddRange(new[] { a[p], a[p + 1], a[p + 2] });
                Member m = null;
                try
                {
                    m = FindMember(FindClass(a[p], a[p + 2]), a[p + 1]);
                }
                catch (StandInError)
                {
                }
                for (int j = 0; j < na; j++)
                {
                    switch (a[3 + j])
                    {
                        case 1:
                            AddWord(r, m == null ? 0 : m.NameId);
                            break;
                        case 2:
                            r.Add(m == null ? ReadError : m.Rep);
                            break;
                        case 3:
                        case 4:
                            if (m == null)
                            {
                                r.Add(ReadError);
                            }
                            else
                            {
                                EncodeLimit(r, m, a[3 + j] == 3 ? m.Max : m.Min, celsius);
                            }
                            break;
                        case 5:
                            r.Add((byte)(m == null ? 0 : 1));
                            break;
                        case 6:
                            r.Add(m == null ? (byte)0 : m.Access);
                            break;
                        case 7:
                            r.Add(m != null && m.Rep == Enum ? Enum : (byte)0);
                            if (m != null && m.Rep == Enum)
                            {
                                AddList(r, m.Enums.Select(e => (int)e));
                            }
                            break;
                        case 8:
                            r.Add(m == null ? (byte)0 : m.Presentation);
                            break;
                        case 9:
                            r.Add(m == null ? (byte)0 : m.Security);
                            break;
                        case 10:
                            if (m == null)
                            {
                                r.Add(ReadError);
                            }
                            else
                            {
                                EncodeValue(r, a[p], a[p + 2], a[p + 1], celsius);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 01 0D sub set …: pages (08), menus of a page (09), elements of a menu instance (06).
        /// </summary>
        private void UserInterface(byte[] a, List<byte> r)
        {
            r.AddRange(new[] { a[2], a[3] });
            switch (a[2])
            {
                case 8:
                    r.AddRange(Pages);
                    break;
                case 9:
                    if (!MenusOfPage.ContainsKey(a[4]))
                    {
                        throw new StandInError(UnknownAddress);
                    }
                    r.Add(a[4]);
                    r.AddRange(MenusOfPage[a[4]]);
                    break;
                case 6:
                    if (!ElementsOfMenu.ContainsKey(a[4]))
                    {
                        throw new StandInError(UnknownAddress);
                    }
                    int[] elements = ElementsOfMenu[a[4]];
                    r.AddRange(new[] { a[4], a[5], (byte)(elements.Length - 1) });
                    for (int i = 1; i < elements.Length; i++)
                    {
                        r.AddRange(new byte[] { Cmi, (byte)elements[0], (byte)elements[i], elements[0] == 1 ? (byte)1 : a[5] });
                    }
                    break;
                default:
                    throw new StandInError(UnsupportedFunction);
            }
        }

        /// <summary>
        /// 01 17 01 block start: per instance from start, instance 1 (instance memberHi memberLo
        /// bit count) — each analog input feeds the loop's process value.
        /// </summary>
        private void ConsumerData(byte[] a, List<byte> r)
        {
            ClassDef c = FindClass(a[3], 0);
            int[] instances = c.Id == 4 ? c.Instances.Where(i => i >= a[4]).ToArray() : new int[0];
            r.AddRange(new[] { a[2], a[3], (byte)instances.Length });
            foreach (int instance in instances)
            {
                r.AddRange(new byte[] { (byte)instance, 1, 1, 0x07, 0x01, 0, 32 });
            }
        }

        /// <summary>
        /// Decodes rep value at a[p] and stores it, then adds rep value as kept, or FF when the
        /// member is unknown or refuses it.
        /// </summary>
        private void Write(List<byte> r, byte[] a, ref int p, int classId, int instance, int memberId, bool celsius)
        {
            byte rep = a[p++];
            object value = Decode(a, ref p, rep);
            try
            {
                Member m = FindMember(FindClass(classId, instance), memberId);
                if (rep != m.Rep)
                {
                    throw new StandInError(BadValue);
                }
                if ((m.Access & 2) == 0)
                {
                    throw new StandInError(ReadOnly);
                }
                if (rep == Float && m.Temperature && celsius)
                {
                    value = (float)value * 9f / 5f + 32f;
                }
                double number = rep == Float ? (double)(float)value : value is long ? (double)(long)value : 0;
                if (number < m.Min || number > m.Max || (rep == Enum && !m.Enums.Contains((byte)(long)value)))
                {
                    throw new StandInError(BadValue);
                }
                values[Key(classId, instance, memberId)] = value;
                EncodeValue(r, classId, instance, memberId, celsius);
            }
            catch (StandInError)
            {
                if (r[1] == 0x04 || r[1] == 0x14)
                {
                    throw;
                }
                r.Add(ReadError);
            }
        }

        /// <summary>
        /// Adds rep value of a member as kept (a temperature in Celsius when asked), or FF when
        /// the member is unknown.
        /// </summary>
        private void EncodeValue(List<byte> r, int classId, int instance, int memberId, bool celsius)
        {
            ClassDef c = FindClass(classId, instance);
            Member m = c.Members.FirstOrDefault(x => x.Id == memberId);
            if (m == null)
            {
                r.Add(ReadError);
                return;
            }
            object value = values[Key(classId, instance, memberId)];
            if (m.Temperature && celsius)
            {
                value = ((float)value - 32f) * 5f / 9f;
            }
            Encode(r, m.Rep, value);
        }

        /// <summary>
        /// A maximum or minimum in the member's own representation when numeric, else as U16.
        /// </summary>
        private static void EncodeLimit(List<byte> r, Member m, double limit, bool celsius)
        {
            if (m.Rep == Float)
            {
                Encode(r, Float, (float)(m.Temperature && celsius ? (limit - 32) * 5 / 9 : limit));
            }
            else
            {
                Encode(r, m.Rep <= S32 ? m.Rep : U16, (long)limit);
            }
        }

        private static void Encode(List<byte> r, byte rep, object value)
        {
            r.Add(rep);
            switch (rep)
            {
                case U8:
                case S8:
                    r.Add((byte)(long)value);
                    break;
                case U16:
                case S16:
                    AddWord(r, (int)(long)value);
                    break;
                case U32:
                case S32:
                    long v = (long)value;
                    r.AddRange(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
                    break;
                case Enum:
                    r.Add(1);
                    r.Add((byte)(long)value);
                    break;
                case Float:
                    r.AddRange(BitConverter.GetBytes((float)value).Reverse());
                    break;
                case Text:
                    byte[] text = Encoding.UTF8.GetBytes((string)value);
                    r.Add((byte)(text.Length + 1));
                    r.AddRange(text);
                    r.Add(0);
                    break;
                case Cmi:
                    r.AddRange((byte[])value);
                    break;
                case Ints:
                    List<int> list = (List<int>)value;
                    r.Add((byte)list.Count);
                    foreach (int item in list)
                    {
                        AddWord(r, item);
                    }
                    break;
            }
        }

        private static object Decode(byte[] a, ref int p, byte rep)
        {
            switch (rep)
            {
                case U8:
                    return (long)a[p++];
                case S8:
                    return (long)(sbyte)a[p++];
                case U16:
                    p += 2;
                    return (long)((a[p - 2] << 8) | a[p - 1]);
                case S16:
                    p += 2;
                    return (long)(short)((a[p - 2] << 8) | a[p - 1]);
                case U32:
                case S32:
                    p += 4;
                    uint u = (uint)((a[p - 4] << 24) | (a[p - 3] << 16) | (a[p - 2] << 8) | a[p - 1]);
                    return rep == U32 ? (long)u : (long)(int)u;
                case Enum:
                    p += 2;
                    return (long)a[p - 1];
                case Float:
                    p += 4;
                    return BitConverter.ToSingle(new[] { a[p - 1], a[p - 2], a[p - 3], a[p - 4] }, 0);
                case Text:
                    int n = a[p++];
                    p += n;
                    return Encoding.UTF8.GetString(a, p - n, n).TrimEnd('\0');
                case Cmi:
                    p += 3;
                    return new[] { a[p - 3], a[p - 2], a[p - 1] };
                case Ints:
                    List<int> list = new List<int>();
                    int count = a[p++];
                    for (int i = 0; i < count; i++, p += 2)
                    {
                        list.Add((a[p] << 8) | a[p + 1]);
                    }
                    return list;
                default:
                    throw new StandInError(BadValue);
            }
        }

        /// <summary>
        /// The class, checking the instance unless it is 0.
        /// </summary>
        private ClassDef FindClass(int classId, int instance)
        {
            ClassDef c = classes.FirstOrDefault(x => x.Id == classId);
            if (c == null || (instance != 0 && !c.Instances.Contains(instance)))
            {
                throw new StandInError(UnknownAddress);
            }
            return c;
        }

        private static Member FindMember(ClassDef c, int memberId)
        {
            Member m = c.Members.FirstOrDefault(x => x.Id == memberId);
            if (m == null)
            {
                throw new StandInError(UnknownAddress);
            }
            return m;
        }

        private static int Key(int classId, int instance, int memberId)
        {
            return (classId << 16) | (instance << 8) | memberId;
        }

        private static void AddList(List<byte> r, IEnumerable<int> items)
        {
            byte[] bytes = items.Select(i => (byte)i).ToArray();
            r.Add((byte)bytes.Length);
            r.AddRange(bytes);
        }

        private static void AddWord(List<byte> r, int value)
        {
            r.Add((byte)(value >> 8));
            r.Add((byte)value);
        }
        #endregion
    }
}
