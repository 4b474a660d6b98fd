/*
 * Runs the host program's entry point on a thread and acts as a WCF client to check how long the
 * host lives. StartHost waits for the named semaphore to exist, takes one slot and polls until an
 * endpoint answers; ReleaseAndWaitForEnd returns the slot and expects the program to end. The
 * tests check that each supported name answers with itself, that the program returns quickly when
 * the semaphore already exists, and that the host stays up while a slot is held.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using Torlalor.LicenseConfigurationTool.ModelHost;
using Xunit;

namespace LicenseToolHosting.Tests
{
    // One class, so that the tests, which share the named semaphore and the port, run one after another.
    public class HostLauncherTests
    {
        /// <summary>
        /// The first supported name is the endpoint probed for readiness and shutdown.
        /// </summary>
        private static readonly string FirstTool = LCTHostConstants.SupportedToolNames[0];

        private static void RunProgram()
        {
            // Runs the entry point on the calling thread, so this call blocks until the program
            // returns.
            typeof(LCTModelServer).Assembly.EntryPoint.Invoke(null, null);
        }

        private static string GetToolName(string toolName)
        {
            // Each tool's endpoint is the base address followed by its name, for example HostUri +
            // "ActivationTool".
            ChannelFactory<ILCTModelServer> factory = new ChannelFactory<ILCTModelServer>(new BasicHttpBinding(), LCTHostConstants.HostUri + toolName);
            try
            {
                return factory.CreateChannel().GetToolName();
            }
            finally
            {
                // Abort skips the graceful close, which could itself throw after a failed call.
                factory.Abort();
            }
        }

        // Tries again until the host has got that far, for at most ten seconds.
        private static T Eventually<T>(Func<T> attempt)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    return attempt();
                }
                catch (Exception) when (watch.Elapsed < TimeSpan.FromSeconds(10))
                {
                    Thread.Sleep(50);
                }
            }
        }

        // Starts the program on a thread and acts as a client: takes a slot, then waits until the host answers.
        private static Thread StartHost(out Semaphore slot)
        {
            Thread host = new Thread(RunProgram);
            host.Start();
            // The semaphore exists only after the program creates it, so opening it is retried.
            slot = Eventually(() => Semaphore.OpenExisting(LCTHostConstants.HostSemaphoreName));
            // The tests expect a held slot to keep the host running.
            slot.WaitOne();
            Eventually(() => GetToolName(FirstTool));
            return host;
        }

        private static void ReleaseAndWaitForEnd(Thread host, Semaphore slot)
        {
            slot.Release();
            slot.Close();
            // A false result from Join means the program had not ended ten seconds after the
            // release.
            Assert.True(host.Join(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void EachSupportedToolAnswersItsOwnName()
        {
            Semaphore slot;
            Thread host = StartHost(out slot);
            foreach (string toolName in LCTHostConstants.SupportedToolNames)
            {
                Assert.Equal(toolName, GetToolName(toolName));
            }

            ReleaseAndWaitForEnd(host, slot);
        }

        [Fact]
        public void StartReturnsAtOnceWhileAnotherHostHoldsTheSemaphore()
        {
            // Creating the named semaphore first makes the program find one already in place.
            using (Semaphore otherHost = new Semaphore(500, 500, LCTHostConstants.HostSemaphoreName))
            {
                Stopwatch watch = Stopwatch.StartNew();
                RunProgram();
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(2));
            }

            // No endpoint should be listening after the program returned, so the call fails.
            Assert.ThrowsAny<CommunicationException>(() => GetToolName(FirstTool));
        }

        [Fact]
        public void HostStaysUpWhileASlotIsHeldAndEndsOnceItIsReleased()
        {
            Semaphore slot;
            Thread host = StartHost(out slot);
            // Timing out here shows the host did not end while the slot was held.
            Assert.False(host.Join(TimeSpan.FromSeconds(7)));
            Assert.Equal(FirstTool, GetToolName(FirstTool));
            ReleaseAndWaitForEnd(host, slot);
            Assert.ThrowsAny<CommunicationException>(() => GetToolName(FirstTool));
        }
    }
}
