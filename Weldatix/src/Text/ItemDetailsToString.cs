/*
 * Builds a text block of name/value pairs with the names padded to one column, or a single-line
 * form of the same pairs. Names and values sit in two parallel lists that AddParameter keeps the
 * same length. The longest name seen so far sets the pad width that ToString uses.
 */
using System;
using System.Collections;
using log4net;

namespace Weldatix.Text
{
    public class ItemDetailsToString
    {
        private static ILog log = LogManager.GetLogger("ItemDetailsToString");

        public string Indent { get; set; } = "";

        private string header;
        /// <summary>
        /// Index i in both lists belongs to the same pair.
        /// </summary>
        private ArrayList parameterNameList;
        private ArrayList parameterValueList;

        /// <summary>
        /// Lengths in characters of the longest name and the longest value string added so far.
        /// </summary>
        private int maxKeyLength;
        private int maxValueLength;

        public ItemDetailsToString()
        {
            this.header = "";
            this.parameterNameList = new ArrayList();
            this.parameterValueList = new ArrayList();

            this.maxKeyLength = 0;
            this.maxValueLength = 0;
        }


        public void AddParameter(string parameterName, object parameterValue)
        {
            try
            {
                if (parameterName == null)
                {
                    throw new Exception("Parameter name can not be null. Current items count = " + parameterNameList.Count);
                }

                // A null value is stored as the text null, so the ToString calls below never see
                // null.
                if (parameterValue == null)
                    parameterValue = "null";

                parameterNameList.Add(parameterName);
                parameterValueList.Add(parameterValue);

                if (parameterName.Length > maxKeyLength)
                    maxKeyLength = parameterName.Length;

                if (parameterValue.ToString().Length > maxValueLength)
                    maxValueLength = parameterValue.ToString().Length;
            }
            catch (Exception e)
            {
                log.Error("Error adding prameter: " + parameterName);
                log.Error(e.ToString());

                // Keeps the lists paired. If the value was already stored, it is replaced by
                // ERROR; if only the name was stored, an ERROR value is added.
                if (parameterNameList.Count == parameterValueList.Count)
                    parameterValueList[parameterValueList.Count - 1] = "ERROR";
                else
                    parameterValueList.Add("ERROR");
            }
        }

        public override string ToString()
        {
            string s = "";

            // atasm header-ul daca e nevoie
            if (header.CompareTo("") != 0)
                s += header + "\n\n";

            for (int i = 0; i < parameterNameList.Count; i++)
            {
                try
                {
                    string parameterName = (string)parameterNameList[i];
                    object parameterValue = parameterValueList[i];

                    s += Indent;
                    // Example: names id and status give maxKeyLength 6, so id with value 1 prints
                    // as id, five spaces, then 1.
                    s += parameterName.PadRight(maxKeyLength) + " ";
                    s += (parameterValue != null ? parameterValue.ToString() : null) + "\n";
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                    // A failing pair prints ERROR!!! in its place and the remaining pairs still
                    // print.
                    s += "ERROR!!!\n";
                }
            }
            return s;
        }

        public string ToOneLine()
        {
            string s = "";

            // atasm header-ul daca e nevoie
            if (header.CompareTo("") != 0)
                s += header + "  ";

            for (int i = 0; i < parameterNameList.Count; i++)
            {
                string parameterName = (string)parameterNameList[i];
                object parameterValue = parameterValueList[i];

                // No padding here: each pair becomes name, space, value and a semicolon, for
                // example id 1; status ok; .
                s += parameterName + " ";
                s += (parameterValue != null ? parameterValue.ToString() : null) + "; ";
            }
            return s;
        }
    }
}
