using System;
using System.ServiceProcess;

using System.Reflection;
using IxroNor.Code;

namespace IxroNor {
    static class Program {
        static void Main(string[] args) {
            // The working directory must be set to the Dentrix folder before anything else, so
            // that Dentrix's native files resolve.
            Environment.CurrentDirectory = ELDANORSettings.DENTRIX_DIRECTORY;
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            // "setup" opens the configuration window, "noservice" runs a single gathering pass in
            // the foreground, and anything else runs as a Windows service.
            if (args != null && args.Length>0 && args[0].ToLower().Contains("setup")) {
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                System.Windows.Forms.Application.Run(new Forms.Welcome());
            }
            else if (args != null && args.Length > 0 && args[0].ToLower().Contains("noservice")) {
                ELDANORDentrixManual service = new ELDANORDentrixManual();
                service.Start();
            } else {
                ServiceBase[] ServicesToRun = new ServiceBase[] { new ELDANORDentrix() };
                ServiceBase.Run(ServicesToRun);
            }
        }

        /// <summary>
        /// This function makes dentrix look forward into the current directory to resolve any dll references
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
            try {
                // Satellite .resources lookups return null so Windows Forms falls back to its
                // neutral resources instead of looking in the Dentrix folder.
                if (args.Name.Split(',')[0].EndsWith(".resources")) return null; //this fixes the windows forms looking for .resources in the wrong place issue

                string[] assemblyName = args.Name.Split(',');
                // Loads the assembly from the Dentrix folder by its simple name. The path is
                // joined by concatenation, so ExePath must end with a separator.
                return Assembly.LoadFrom(ELDANORSettings.DENTRIX_DIRECTORY + assemblyName[0] + ".dll");
            } catch (System.IO.FileNotFoundException) {
                // No such DLL in the Dentrix folder: null lets the runtime go on with its own lookup.
                return null;
            } catch (Exception exe) {
                throw new ApplicationException("Failed resolving assembly", exe);
            }
        }
    }
}
