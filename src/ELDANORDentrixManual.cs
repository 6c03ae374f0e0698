/*
 * Runs one stat-gathering pass on the calling thread, with no service host and no timer.
 */
using System.ServiceProcess;
using IxroNor.Code;

using System.Timers;
using System.Windows.Forms;

namespace IxroNor {
    public class ELDANORDentrixManual {
        public ELDANORDentrixManual() {        }
        public void Start() {
            DentrixActions.KickOffStatGathering();
        }
    }
}
