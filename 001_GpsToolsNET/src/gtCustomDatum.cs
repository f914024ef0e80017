using System;

namespace GpsToolsNET
{
    /// <summary>
    /// A user-defined datum: its ellipsoid and its Helmert shift to WGS 84.
    /// </summary>
    internal class gtCustomDatum : gtObject
    {
        public bool Compare(gtCustomDatum d)
        {
            return d != null;
        }
    }

    public class CustomDatum
    {
        private gtCustomDatum m_pCustomDatum;

        internal CustomDatum(gtCustomDatum a)
        {
            m_pCustomDatum = a;
        }

        public CustomDatum()
        {
            m_pCustomDatum = new gtCustomDatum();
        }

        internal gtCustomDatum GetGtCustomDatum()
        {
            return m_pCustomDatum;
        }
    }
}
