/*
 * Keeps a source object, a param object and an integer id, with reference counts on both objects.
 * The constructor and both setters add a reference to the incoming object before releasing the one
 * they replace. The getters hand out the stored instance with one more reference, and Close drops
 * the message's own references. Text output comes only from the param.
 */
using System;
namespace GpsToolsNET
{
    /// <summary>
    /// Carries a source, a param and an id. The message holds one reference to each object and
    /// releases them in Close.
    /// </summary>
    class gtMessage : gtObject
    {
        gtObject m_source;
        gtObject m_param;
        int m_message_id;
        /// <summary>
        /// The incoming objects get their references before the fields are assigned. The release
        /// branches find null fields here and do nothing.
        /// </summary>
        public gtMessage(gtObject src, gtObject param, int msg_id)
        {
            bool done = false;
            try
            {
                m_source = null;
                if (src != null)
                {
                    src.AddReference();
                }
                if (m_source != null && !Environment.HasShutdownStarted)
                {
                    if (m_source.ReleaseObject() == 0) m_source.Dispose();
                    m_source = null;
                }
                m_source = src;
                m_param = null;
                if (param != null)
                {
                    param.AddReference();
                }
                if (m_param != null && !Environment.HasShutdownStarted)
                {
                    if (m_param.ReleaseObject() == 0) m_param.Dispose();
                    m_param = null;
                }
                m_param = param;
                m_message_id = msg_id;
                done = true;
            }
            finally
            {
                // Dispose runs only when a step above threw, because the flag is set last.
                if (!done) Dispose();
            }
        }
        /// <summary>
        /// Both objects start as null, so Close and GetString do nothing until a setter fills them.
        /// </summary>
        public gtMessage()
        {
            bool done = false;
            try
            {
                m_source = null;
                m_param = null;
                m_message_id = 0;
                done = true;
            }
            finally
            {
                if (!done) Dispose();
            }
        }
        public override void Close()
        {
            // Each field is set to null after its release, so a second Close releases nothing
            // more. During shutdown the fields are left as they are.
            if (m_source != null && !Environment.HasShutdownStarted)
            {
                if (m_source.ReleaseObject() == 0) m_source.Dispose();
                m_source = null;
            }
            if (m_param != null && !Environment.HasShutdownStarted)
            {
                if (m_param.ReleaseObject() == 0) m_param.Dispose();
                m_param = null;
            }
        }
        /// <summary>
        /// The caller receives an added reference and must release it.
        /// </summary>
        public gtObject GetSource()
        {
            { gtObject r_to_reference = m_source; if (r_to_reference != null) r_to_reference.AddReference(); }
            return m_source;
        }
        public void SetSource(gtObject a)
        {
            // Adding first keeps the object alive when it is already the current source. For
            // example, a count of 1 rises to 2 and falls back to 1 at the release below, so it
            // never reaches 0 and the object is not disposed.
            if (a != null)
                a.AddReference();
            if (m_source != null && !Environment.HasShutdownStarted)
            {
                if (m_source.ReleaseObject() == 0) m_source.Dispose();
                m_source = null;
            }
            m_source = a;
        }
        public gtObject GetParam()
        {
            { gtObject r_to_reference = m_param; if (r_to_reference != null) r_to_reference.AddReference(); }
            // Same contract as GetSource: the caller owns the added reference.
            return m_param;
        }
        public void SetParam(gtObject v)
        {
            // Passing null releases the old param and leaves the field null.
            if (v != null)
                v.AddReference();
            if (m_param != null && !Environment.HasShutdownStarted)
            {
                if (m_param.ReleaseObject() == 0) m_param.Dispose();
                m_param = null;
            }
            m_param = v;
        }
        public int GetMessageID()
        {
            return m_message_id;
        }
        public void SetMessageID(int v)
        {
            // The id is stored as given, with no range check.
            m_message_id = v;
        }
        /// <summary>
        /// The text comes from the param. With no param, the result is null.
        /// </summary>
        public override gtString GetString()
        {
            // The param is read without adding a reference, and its GetString decides what is
            // returned.
            gtObject m = m_param;
            return m != null ? m.GetString() : null;
        }
    }
}
