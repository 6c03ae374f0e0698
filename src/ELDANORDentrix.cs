/*
 * Runs stat gathering as a Windows service on one timer. The first tick comes 10 seconds after
 * start, and each tick reschedules itself for early the next day before it gathers.
 */
using System;
using System.ServiceProcess;

using System.Threading;
using System.Timers;
using System.Diagnostics;


using IxroNor.Code;

namespace IxroNor {
    public class ELDANORDentrix : ServiceBase {
        private System.Timers.Timer timer = null;

        public ELDANORDentrix() {
            ServiceName = ELDANORSettings.ELDANORServiceName;
            EventLog.Log = ELDANORSettings.ELDANOREventLog;
        }

        protected override void OnStart(string[] args) {
            timer = new System.Timers.Timer();
            timer.Interval = 10000;//10 seconds
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Start();
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e) {
            timer.Stop();
            // Next(3) gives 0–2 hours and Next(59) gives 0–58 minutes. For example, a tick at
            // 14:30 that draws 2 and 15 next fires tomorrow at 02:15, which is 11 h 45 min later.
            Int32 rndTimeHours = new Random().Next(3);
            Int32 rndTimeMinutes = new Random().Next(59);
            timer.Interval = DateTime.Today.AddDays(1).AddHours(rndTimeHours).AddMinutes(rndTimeMinutes).Subtract(DateTime.Now).TotalMilliseconds;
            timer.Start();

            DentrixActions.KickOffStatGathering();
        }

        protected override void OnStop() {
        }
    }
}
