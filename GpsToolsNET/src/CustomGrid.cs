/*
 * Wraps a gtCustomGrid and exposes its grid projection settings as .NET properties. Each property
 * accessor, and Compare, forwards to the wrapped object and then calls m_check_error before
 * returning. Angles are held in radians by the wrapped grid and in degrees here, and each accessor
 * converts them. Datum and algorithm values are cast between enums and the grid's integer codes.
 * The internal constructor and GetGtCustomGrid pass the same underlying object between wrappers
 * without copying it.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
    public partial class CustomGrid
    {
        /// <summary>
        /// The wrapped grid holds all state, and this class keeps no copy of any value, so every
        /// read reflects the grid's current settings.
        /// </summary>
        private GpsToolsNET.gtCustomGrid m_pCustomGrid;

        //====================================================================================

        internal CustomGrid(gtCustomGrid customGrid)
        {
            // Adopts an existing gtCustomGrid by reference, so changes made through this wrapper
            // and through any other holder of the same object are seen by both.
            m_pCustomGrid = customGrid;            
        }

        //====================================================================================

        public CustomGrid()
        {
            // Public construction creates a fresh grid that only this wrapper refers to.
            m_pCustomGrid = new gtCustomGrid();
        }

        //====================================================================================

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Compare(CustomGrid customGrid)
        {
            bool bResult;
            gtCustomGrid grid2;

            // Unwraps the argument so the comparison runs between the two underlying grids. A null
            // argument throws here, before any comparison.
            grid2 = customGrid.m_pCustomGrid;
            bResult = m_pCustomGrid.Compare(grid2);
            // m_check_error runs right after the call into the grid and before the value is handed
            // back, so whatever error state it inspects belongs to that call.
            m_check_error();
            return bResult;
        }

        //====================================================================================

        public Datum Datum { 
            get
            {
                short  DatumInx;

                DatumInx = m_pCustomGrid.GetDatumInx();
                m_check_error();
                // The raw index is cast straight to Datum, so the enum member is picked by its
                // numeric value.
                return (Datum)DatumInx;
            }
            set
            {
                // The enum is narrowed back to the short index the grid stores, which reverses the
                // getter's cast.
                m_pCustomGrid.SetDatumInx((short)(int)value);
                m_check_error();
            }
        }

        public CustomDatum CustomDatum
        {
            get
            {
                gtCustomDatum datum;
                CustomDatum customDatum;
                
                datum = m_pCustomGrid.GetCustomDatum();
                m_check_error();
                // A null datum from the grid becomes null here rather than an empty wrapper, so
                // callers test for null to see that no custom datum is set.
                if (datum != null)
                {
                    customDatum = new CustomDatum(datum);
                    
                } else
                {
                    customDatum = null;
                }
                return customDatum;
            }
            set
            {
                gtCustomDatum datum;
                
                // Assigning null passes null on to the grid rather than an empty datum.
                if (value != null)
                {
                    datum = value.GetGtCustomDatum();                    
                }
                else
                {
                    datum = null;
                }
                m_pCustomGrid.SetCustomDatum(datum);
                m_check_error();

            }
        }

        public Algorithm Algorithm
        {
            get
            {
                int x;
                
                x = m_pCustomGrid.GetAlgorithm();
                m_check_error();

                return (Algorithm)x;
            }
            set
            {
                m_pCustomGrid.SetAlgorithm((int)value);             
                m_check_error();
            }
        }

        public double FalseEasting
        {
            get
            {
                double d;
                d = m_pCustomGrid.GetFalseEasting();
                m_check_error();
                return d;
            }
            set
            {
                m_pCustomGrid.SetFalseEasting(value);  
                m_check_error(); 
            }
        }

        public double FalseNorthing
        {
            get
            {
                double d;
                d = m_pCustomGrid.GetFalseNorthing();
                m_check_error();
                return d;
            }
            set
            {
                m_pCustomGrid.SetFalseNorthing(value);
                m_check_error();
            }
        }

        public double LongitudeOfOrigin
         {
            get
            {
                double d;
                // Example: a stored value of π/2 radians reads back as 90 degrees. The setter does
                // the inverse and stores 90 as π/2, and the other angle properties convert the
                // same way.
                d = (m_pCustomGrid.GetLongitudeOfOriginRads() * 180.0) / Math.PI;
                m_check_error();
                return d;
            }
            set
            {
                 m_pCustomGrid.SetLongitudeOfOriginRads(value * Math.PI / 180.0 );
                 m_check_error();
            }
        }

        public double LatitudeOfOrigin
        {
            get
            {
                double d;
                d = (m_pCustomGrid.GetLatitudeOfOriginRads() * 180.0) / Math.PI;
                m_check_error();
                return d;
            }
            set
            {
               m_pCustomGrid.SetLatitudeOfOriginRads(value * Math.PI / 180.0);
               m_check_error();
            }
        }

        public double ScaleFactor
        {
            get
            {
                double d;
                d = m_pCustomGrid.GetScaleFactor();
                m_check_error();
                return d;
            }
            set
            {
                m_pCustomGrid.SetScaleFactor(value);
                m_check_error();
            }
        }

        public double LatitudeSP1
        {
            get
            {
                double d;
                d = (m_pCustomGrid.GetLatitudeSP1Rads() * 180.0) / Math.PI;
                m_check_error();
                return d;
            }
            set
            {
                m_pCustomGrid.SetLatitudeSP1Rads(value * Math.PI / 180.0);
                m_check_error();
            }
        }

        public double LatitudeSP2
        {
            get
            {
                double d;
                d = (m_pCustomGrid.GetLatitudeSP2Rads() * 180.0) / Math.PI;
                m_check_error();
                return d;
            }
            set
            {
                m_pCustomGrid.SetLatitudeSP2Rads(value * Math.PI / 180.0);
                m_check_error();
            }
        }

        /// <summary>
        /// Reads the same index as the Datum getter but returns the raw short without the enum
        /// cast. This property has no setter, so writes go through Datum.
        /// </summary>
        public short DatumInx
        {
            get
            {
                short x; 
                x = m_pCustomGrid.GetDatumInx();
                m_check_error();
                return x;
            }
        }


        /// <summary>
        /// Hands out the wrapped instance itself, not a copy, so any change a caller makes to it
        /// changes this grid.
        /// </summary>
        internal gtCustomGrid GetGtCustomGrid()
        {
            return m_pCustomGrid;
        }
    }
}
