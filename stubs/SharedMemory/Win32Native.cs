// Stand-in for the SharedMemory named-mutex helper: the Win32 mutex calls over
// System.Threading.Mutex.
using System;
using System.Collections.Generic;
using System.Threading;

namespace SharedMemory
{
    public class Win32Native
    {
        const int WAIT_OBJECT_0 = 0;
        const int WAIT_TIMEOUT = 0x102;

        static Dictionary<IntPtr, Mutex> mutexes = new Dictionary<IntPtr, Mutex>();

        public static IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName)
        {
            Mutex mutex = new Mutex(bInitialOwner, lpName);
            IntPtr handle = mutex.SafeWaitHandle.DangerousGetHandle();
            mutexes[handle] = mutex;
            return handle;
        }

        /// <summary>
        /// 0 when the mutex is acquired, 0x102 when the time runs out.
        /// </summary>
        public static int WaitForSingleObject(IntPtr hHandle, int dwMilliseconds)
        {
            return mutexes[hHandle].WaitOne(dwMilliseconds) ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
        }
    }
}
