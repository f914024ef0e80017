using System;
using System.Windows.Forms;
using GpsToolsNET;

/// <summary>
/// Shows the fixes of the GPS on COM&lt;port&gt; in a form:  GpsFixForm port [licence key]
/// The baud rate is found by the library. When the port cannot be enabled (as at the licence
/// check), the library's error is printed and the exit code is 1.
/// </summary>
static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        short port = args.Length > 0 ? short.Parse(args[0]) : (short)1;
        if (args.Length > 1) new License().LicenseKey = args[1];

        var form = new Form { Text = "GPS on COM" + port, Width = 460, Height = 300 };
        var fixes = new ListBox { Dock = DockStyle.Fill };
        form.Controls.Add(fixes);
        using (var parser = new NmeaParser { ComPort = port, BaudRate = 0, GpsDatum = Datum.WGS_84 })
        {
            parser.OnGpsFix += fix => fixes.Items.Insert(0, string.Format("{0:HH:mm:ss}  {1:F5} {2:F5}  {3}D",
                fix.UTC, fix.Position.Latitude, fix.Position.Longitude, fix.FixType));
            parser.OnComStatus += s => form.Text = string.Format("GPS on COM{0} at {1} baud: {2}",
                s.ComPort, s.BaudRate, s.ValidFix ? "fix" : s.ValidNmea ? "no fix" : "no NMEA");
            form.Load += (s, e) =>
            {
                parser.Parent = form;
                try
                {
                    parser.PortEnabled = true;
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("GpsFixForm: " + ex.Message);
                    Environment.ExitCode = 1;
                    form.BeginInvoke(new Action(form.Close));
                }
            };
            Application.Run(form);
        }
    }
}
