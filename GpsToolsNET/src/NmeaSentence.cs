namespace GpsToolsNET
{
    public partial class NmeaSentence
    {
        private gtNmeaSentence m_pNmeaSentence;
        internal NmeaSentence(gtNmeaSentence a)
        {
            m_pNmeaSentence = a;
        }
        /// <summary>
        /// Creates a fresh wrapped sentence, unlike the internal constructor, which shares an
        /// existing one.
        /// </summary>
        public NmeaSentence()
        {
            m_pNmeaSentence = new gtNmeaSentence();
        }
        /// <summary>
        /// Index is passed through unchanged. Any range check belongs to the wrapped object and
        /// surfaces as an exception from m_check_error.
        /// </summary>
        public string Fields(short Index)
        {
            gtString s;
            string v;
            s = m_pNmeaSentence.GetField(Index);
            m_check_error();
            // A missing field gives null here, not an empty string.
            if (s != null)
            {
                v = s.TString();
            }
            else
            {
                v = null;
            }
            return v;
        }
        /// <summary>
        /// A new gtString is built for the value on every call.
        /// </summary>
        public void SetField(short Index, string Value)
        {
            var p = new gtString(Value);
            m_pNmeaSentence.SetField(Index, p);
            m_check_error();
        }
        /// <summary>
        /// The count is a short, as is the index taken by Fields and SetField.
        /// </summary>
        public short FieldsCount
        {
            get
            {
                var value = m_pNmeaSentence.GetCount();
                m_check_error();
                return value;
            }
        }

        /// <summary>
        /// Returns null, not an empty string, when the wrapped sentence gives no command.
        /// </summary>
        public string Command
        {
            get
            {
                gtString t;
                string v;
                t = m_pNmeaSentence.GetCmdStr();
                m_check_error();
                if (t != null)
                {
                    v = t.TString();
                }
                else
                {
                    v = null;
                }
                return v;
            }

            set
            {
                var p = new gtString(value);
                m_pNmeaSentence.SetCmdStr(p);
                m_check_error();
            }
        }
        /// <summary>
        /// Returns null, not an empty string, when no sentence text comes back.
        /// </summary>
        public string Sentence
        {
            get
            {
                gtString t;
                string v;
                t = m_pNmeaSentence.GetSentence(false);
                m_check_error();
                if (t != null)
                {
                    v = t.TString();
                }
                else
                {
                    v = null;
                }
                return v;
            }

            set
            {
                var p = new gtString(value);
                m_pNmeaSentence.SetSentence(p);
                m_check_error();
            }
        }
        public string FullCommand
        {

            set
            {
                // This setter writes the command string with SetCmdStr, the same as Command. Only
                // the getter returns the full command.
                var p = new gtString(value);
                m_pNmeaSentence.SetCmdStr(p);
                m_check_error();
            }
            get
            {
                gtString t;
                string v;
                t = m_pNmeaSentence.GetFullCmdStr();
                m_check_error();
                if (t != null)
                {
                    v = t.TString();
                }
                else
                {
                    v = null;
                }
                return v;
            }
        }
    }
}
