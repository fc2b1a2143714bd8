/*
 * Detects whether another client with the same name already runs in this Windows session, using a
 * named mutex in the Local namespace. The constructor either opens the existing mutex or creates
 * one that grants everyone full control and takes ownership of it, and existingClient records
 * which happened. releaseMutex gives up ownership and drops the handle.
 */
using System;
using System.Threading;
using System.Security.Principal;
using System.Security.AccessControl;


namespace Ops
{
    public class SingleClient
    {
        private Mutex mutex;
        public bool existingClient;
        public string Name;

        public SingleClient(string name)
        {
            existingClient = false;

            try
            {
                try
                {
                    // If opening fails for any reason, such as not found or access denied, mutex
                    // stays null and the code falls through to creating the mutex.
                    mutex = Mutex.OpenExisting("Local\\" + name, MutexRights.FullControl);
                }
                catch (Exception) { }
            }
            catch (WaitHandleCannotBeOpenedException) { }

            if (mutex == null)
            {
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                MutexSecurity mutexSecurity = new MutexSecurity();
                MutexAccessRule rule = new MutexAccessRule(sid, MutexRights.FullControl, AccessControlType.Allow);
                mutexSecurity.AddAccessRule(rule);
                bool mutexWasCreated;
                // Another process can create the mutex between the open and this call;
                // mutexWasCreated is then false, and this instance counts as a second client
                // without waiting.
                mutex = new Mutex(false, "Local\\" + name, out mutexWasCreated, mutexSecurity);

                // Name is assigned only on this creation path and stays null when an existing
                // mutex was opened.
                Name = name;
                if (mutexWasCreated)
                {
                    // Mutex ownership belongs to the calling thread, so releaseMutex must later
                    // run on this same thread.
                    mutex.WaitOne();
                }
                existingClient = !mutexWasCreated;
            }
            else
            {
                existingClient = true;                
            }
        }

        public void releaseMutex()
        {
            try
            {
                if (mutex != null)
                {
                    // Only the instance that took ownership releases it. Exceptions are swallowed,
                    // and on success existingClient ends up false.
                    if (!existingClient)
                    {
                        mutex.ReleaseMutex();
                    }
                    mutex.Dispose();
                    mutex.Close();
                    mutex = null;
                    existingClient = false;
                }
            }
            catch (Exception) { }
        }
    }
}
