// The desktop gadget's part: create the component, initialize it, show what the gadget shows and
// close it when done.   usage: GadgetHost.exe [test] [N]
//   test: test mode (stub hardware);  N: stop after N location prints (default: at Ctrl+C)
using System;
using System.Threading;
using Nokia.RallaLia.Gadget.Business;

static class Program
{
    static void Main(string[] args)
    {
        int prints = 0;
        foreach (string a in args) int.TryParse(a, out prints);
        var stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };

        var gadget = new ComponentFacade();
        gadget.Initialize(Array.IndexOf(args, "test") >= 0);
        Console.WriteLine("ValidHardware=" + gadget.ValidHardware);
        Console.WriteLine("IsPreviousLocationAvailable=" + gadget.IsPreviousLocationAvailable());
        for (int i = 1; ; i++)
        {
            Console.WriteLine("CurrentLocation: " + gadget.CurrentLocation);
            if (i == prints || stop.WaitOne(3000)) break;
        }
        gadget.Close();
    }
}
