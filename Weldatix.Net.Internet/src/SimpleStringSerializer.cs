using System;
using System.Text;
using System.Globalization;

namespace Weldatix.Net.Internet
{
    public class SimpleStringSerializer
    {
        private StringBuilder b = new StringBuilder();
        /// <summary>
        /// The en culture fixes '.' as the decimal point, so 1.5 is written as "1.5" under any
        /// thread culture; the deserializer uses the same format.
        /// </summary>
        private static NumberFormatInfo numberFormat = CultureInfo.CreateSpecificCulture("en").NumberFormat;
        /// <summary>
        /// This default field separator matches the deserializer's default; a string value
        /// containing it splits into extra fields on reading.
        /// </summary>
        private char separator = (char)4;
        /// <summary>
        /// Create a serializer with a custom separator
        /// </summary>
        public SimpleStringSerializer(char separator)
        {
            this.separator = separator;
        }

        /// <summary>
        /// Serialize a float
        /// </summary>
        /// <param name="val"></param>
        public void Add(float val)
        {
            b.Append(Convert.ToString(val, numberFormat));
            b.Append(separator);
        }

        /// <summary>
        /// Serialize a double
        /// </summary>
        /// <param name="val"></param>
        public void Add(double val)
        {
            b.Append(Convert.ToString(val, numberFormat));
            b.Append(separator);
        }

        /// <summary>
        /// Serialize an int
        /// </summary>
        /// <param name="val"></param>
        public void Add(int val)
        {
            b.Append(val);
            b.Append(separator);
        }

        /// <summary>
        /// Serialize a bool
        /// </summary>
        /// <param name="val"></param>
        public void Add(bool val)
        {
            // One character is written per bool, and ReadBool treats only "1" as true.
            b.Append(val ? "1" : "0");
            b.Append(separator);
        }
        /// <summary>
        /// Serialize a bool array
        /// </summary>
        /// <param name="vals"></param>
        public void Add(params bool[] vals)
        {
            // The whole array becomes one field with no inner separators, so {true,false,true}
            // becomes "101"; an empty array gives an empty field.
            foreach (bool val in vals)
                b.Append(val ? "1" : "0");
            b.Append(separator);
        }

        /// <summary>
        /// Serialize a string
        /// </summary>
        /// <param name="val"></param>
        public void Add(string val)
        {
            b.Append(val);
            b.Append(separator);
        }

        /// <summary>
        /// Get the serialized string
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // Serialize is one-shot, because b is set to null below and a second call throws.
            if (b == null)
                throw new Exception("Can not call serialize for second time");

            // Remove last separator
            if (b.Length > 0)
                b.Remove(b.Length - 1, 1);
            string str = b.ToString();
            b.Clear();
            b = null;

            return str;
        }
    }

    public class SimpleStringDeserializer
    {
        private string[] ser;
        private int idx = 0;
        private char separator = (char)4;
        private static NumberFormatInfo numberFormat = CultureInfo.CreateSpecificCulture("en").NumberFormat;
        /// <summary>
        /// Current does not advance, and reading past the last field throws
        /// IndexOutOfRangeException.
        /// </summary>
        public string Current { get { return ser[idx]; } }
        public int CurrentIdx { get { return idx; } }
        public int Length { get { return ser.Length; } }
        /// <summary>
        /// Create a deserializer with default separtor
        /// </summary>
        /// <param name="serial"></param>
        public SimpleStringDeserializer(string serial)
            : this(serial, (char)4)
        {
        }

        /// <summary>
        /// Create a deserializer with a custom separator
        /// </summary>
        /// <param name="serial"></param>
        public SimpleStringDeserializer(string serial, char separator)
        {
            this.separator = separator;
            // An empty serial still yields one empty field, so Length is 1.
            ser = serial.Split(new char[] { separator });
        }

        /// <summary>
        /// This constructor shares the caller's array without splitting it, and reading starts at
        /// startIdx.
        /// </summary>
        public SimpleStringDeserializer(string[] ser, int startIdx, char separator)
        {
            this.ser = ser;
            this.idx = startIdx;
            this.separator = separator;
        }
        /// <summary>
        /// Move to the next object.
        /// </summary>
        /// <returns></returns>
        public string ReadNext()
        {
            return ser[idx++];
        }

        /// <summary>
        /// Get next string
        /// </summary>
        /// <returns></returns>
        public string ReadString()
        {
            return ser[idx++];
        }

        /// <summary>
        /// Get next bool
        /// </summary>
        /// <returns></returns>
        public bool ReadBool()
        {
            return ReadNext() == "1" ? true : false;
        }

        /// <summary>
        /// Get next bool array
        /// </summary>
        /// <returns></returns>
        public bool[] ReadBoolsArray()
        {
            string val = ReadNext();
            // The array length equals the field length, and any character other than '1' reads as
            // false.
            bool[] array = new bool[val.Length];
            for (int i = 0; i < val.Length; i++)
                array[i] = (val[i] == '1') ? true : false;
            return array;
        }

        /// <summary>
        /// Get next int
        /// </summary>
        /// <returns></returns>
        public int ReadInt()
        {
            return Convert.ToInt32(ReadNext());
        }

        /// <summary>
        /// Get next Int64
        /// </summary>
        /// <returns></returns>
        public Int64 ReadInt64()
        {
            return Convert.ToInt64(ReadNext());
        }

        /// <summary>
        /// Get next float
        /// </summary>
        /// <returns></returns>
        public float ReadSingle()
        {
            // This uses the same en number format as the serializer, so "1.5" parses the same
            // under any culture.
            return Convert.ToSingle(ReadNext(), numberFormat);
        }

        /// <summary>
        /// Get next double
        /// </summary>
        /// <returns></returns>
        public double ReadDouble()
        {
            return Convert.ToDouble(ReadNext(), numberFormat);
        }


    }
}
