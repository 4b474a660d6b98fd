/*
 * Hosts one WCF service per supported tool name and keeps them open while other holders take slots
 * of a named semaphore. The semaphore also acts as a single-instance guard: if it already exists,
 * or this process did not create it, nothing is hosted. Once the hosts are open, RunHosts polls
 * the semaphore until no other holder remains, then closes the hosts and the semaphore.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;
using Torlalor.LicenseConfigurationTool.ModelHost;
using ModelLib;

namespace LicenseToolHosting
{
    using PayloadDecryption;

    internal abstract class HostLauncher
    {
        internal static object sharedState;

        private static void Main()
        {
            RunHosts();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunHosts()
        {
            // When this check fails, the method returns before touching the semaphore or creating
            // any host.
            if (!NoOpHelper.TryDecryptResource(0))
            {
                return;
            }

            Semaphore semaphore = null;
            bool flag = false;
            try
            {
                // Success here means another host already runs. A denied access is treated like
                // absence, so creation is tried below.
                semaphore = Semaphore.OpenExisting(LCTHostConstants.HostSemaphoreName);
                flag = true;
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                flag = false;
            }
            catch (UnauthorizedAccessException)
            {
                flag = false;
            }

            if (flag)
            {
                semaphore.Close();
                return;
            }

            try
            {
                // The count starts at its maximum of 500. The flag receives whether this call
                // created the semaphore.
                semaphore = new Semaphore(500, 500, LCTHostConstants.HostSemaphoreName, out flag);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                flag = false;
            }
            catch (UnauthorizedAccessException)
            {
                flag = false;
            }

            // Another host may have created the semaphore since the check above; then this one
            // closes its handle and returns.
            if (!flag)
            {
                semaphore?.Close();
                return;
            }

            Dictionary<string, ServiceHost> hosts = new Dictionary<string, ServiceHost>();
            string[] supportedToolNames = LCTHostConstants.SupportedToolNames;
            for (int i = 0; i < supportedToolNames.Length; i++)
            {
                string toolName = supportedToolNames[i];
                string address = LCTHostConstants.HostUri + toolName;
                // Each tool gets its own model instance, passed to ServiceHost as a singleton that
                // serves every call on that address. A repeated tool name makes Add throw before
                // any host opens.
                LCTModelServer modelServer = new LCTModelServer(ModelFactory.GetModelInstance(toolName));
                Uri[] baseAddresses = new Uri[]
                {
                    new Uri(address)
                };
                ServiceHost serviceHost = new ServiceHost(modelServer, baseAddresses);
                hosts.Add(toolName, serviceHost);
            }

            try
            {
                foreach (ServiceHost serviceHost in hosts.Values)
                {
                    serviceHost.Open();
                }

                Thread.Sleep(5000);
                // Release returns the count left after this take. With no other holders that is
                // 499, so the loop ends at once. If two clients hold slots it is 497, so the host
                // retakes a slot, waits a second and rechecks.
                semaphore.WaitOne();
                while (semaphore.Release() < 499)
                {
                    semaphore.WaitOne();
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                // Any failure while opening or polling sets exit code 1, and the hosts are still
                // closed below.
                Console.Error.WriteLine(ex.Message);
                Environment.ExitCode = 1;
            }
            finally
            {
                foreach (ServiceHost serviceHost in hosts.Values)
                {
                    if (serviceHost.State == CommunicationState.Opened)
                    {
                        // Close errors are swallowed so one host cannot stop the others closing.
                        try
                        {
                            serviceHost.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }

            semaphore.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysTrue()
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static HostLauncher FindHostOrNull()
        {
            return null;
        }
    }
}
