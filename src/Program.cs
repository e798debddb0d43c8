/*
 * Starts the VelbeVio service either under the service control manager or, for debugging, as a
 * console app that calls Start itself and then idles.
 */
using System;
using System.ServiceProcess;
using System.Threading;

namespace VelbeVio
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            bool bService;
            // Only a first argument beginning with "-a" selects app mode; no arguments, or any
            // other first argument, runs as a service.
            if( (args.Length>0) && args[0].StartsWith("-a") )
            {
                bService=false;
                Console.WriteLine("VelbeVio as app...");
            }
            else
            {
                bService=true;
            }

            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new VelbeVio() };
            if( bService )
            {
                ServiceBase.Run(ServicesToRun);
            }
            else
            {
               // debugging
               Console.WriteLine("Starting up as app...");
               VelbeVio svc = ServicesToRun[0] as VelbeVio;
               svc.Start( args );
               Console.WriteLine("Running...");
               // loop till stopped
               for (;;)
               {
                  // The loop keeps the process alive after Start returns; nothing inside it ends
                  // the loop.
                  Thread.Sleep(3000);
               }
            }
        }


    }
}
