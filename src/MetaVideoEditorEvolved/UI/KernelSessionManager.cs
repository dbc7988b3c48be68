/*
 * Exposes one shared instance whose RealKernel reads Kernel.Instance on each access, so it
 * reflects whichever kernel Init created last.
 */
using mveEngine;

namespace MetaVideoEditorEvolved.UI
{
    public class KernelSessionManager
    {
        public static readonly KernelSessionManager SessionInstance = new KernelSessionManager();

        public Kernel RealKernel
        {
            get { return Kernel.Instance; }
        }
    }
}
