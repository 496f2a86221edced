/*
 * Runs every service agent on a fixed interval until cancelled. The constructor loads the agents
 * and reads the interval. Initialize sets up one controller per agent and creates a task that has
 * not started yet. Start launches that task. RequestStop cancels it, waits for it to finish, and
 * then closes the controllers. When no agent was loaded, every public method returns at once,
 * because the controllers, task and token source are never created.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.Talsatro.TransferInterface.CpsConfig;
using IXVEVO.ActiveHealth.Commons.Properties;

namespace IXVEVO.ActiveHealth.Service.Agents
{
    class ServiceAgentsOrchestrator
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ServiceAgentsOrchestrator));

        private List<Agent> _agents;
        private List<IAgentServiceController> _agentServiceControllers;
        private int _delay;
        private Task _runningTask;
        private CancellationTokenSource _cancelationRequester;

        public ServiceAgentsOrchestrator()
        {
            _agents = new ServiceAgentsLoader().LoadAgents();
            
            LOG.InfoFormat("Loaded {0} service agents", _agents.Count);
            
            if (_agents.Count == 0) {
                LOG.Info("No agent has a service component, service will end");
                return;
            }
            
            CpsConfigFile config = new CpsConfigFile(new BaseCloudProperties(), true);
            // ReadIntProperty yields a nullable int, so a missing ServiceDelay setting falls back
            // to 5000 ms.
            _delay = config.ReadIntProperty("ServiceDelay") ?? 5000;

            LOG.InfoFormat("Delay set to {0}ms", _delay);
        }

        public void Initialize()
        {
            if (_agents.Count == 0) {
                return;
            }

            LOG.InfoFormat("Initializing controllers...");

            _agentServiceControllers = new List<IAgentServiceController>();

            _agents.ForEach(agent => {
                IAgentServiceController controller = agent.ServiceController;
                _agentServiceControllers.Add(controller);
                LOG.InfoFormat("Initializing controller for {0}...", agent.Name);
                controller.Setup(agent);
            });
            
            _cancelationRequester = new CancellationTokenSource();
            // The task is created here but not started, so Start must follow Initialize.
            _runningTask = new Task(RunAgents, _cancelationRequester.Token);
        }

        public void Start()
        {
            if (_agents.Count == 0) {
                return; 
            }

            LOG.InfoFormat("Starting Task");
            _runningTask.Start();
        }

        public void RequestStop()
        {
            if (_agents.Count == 0) {
                return; 
            }

            LOG.InfoFormat("Requesting Stop");
            _cancelationRequester.Cancel();
            // The wait covers RunAgents joining all its threads, so Close runs only after every
            // Run call has returned.
            _runningTask.Wait();
            _agentServiceControllers.ForEach(controller => {
                controller.Close();
            });
        }

        /// <summary>
        /// Each cycle starts one new thread per agent and does not wait for them. It then sleeps
        /// for the interval, so the interval runs from the end of dispatch, not from the end of the
        /// agents' work.
        /// </summary>
        private void RunAgents()
        {
            // Limit concurrent threads to the processor count
            Semaphore semaphore = new Semaphore(Environment.ProcessorCount, Environment.ProcessorCount);
            // Finished threads are pruned from this list at the start of each cycle, and the rest
            // are joined at exit.
            List<Thread> threads = new List<Thread>();

            while (!_cancelationRequester.Token.IsCancellationRequested) {
                DateTime start = DateTime.Now;
                threads.RemoveAll(t => !t.IsAlive);

                _agents.ForEach(agent => {
                    Thread thread = new Thread(() => {
                        // The semaphore caps how many Run calls proceed at once. With 4 processors
                        // and 6 agents, two threads block here until a slot frees.
                        semaphore.WaitOne();

                        try {
                            LOG.DebugFormat("Running service agent {0}", agent.Name);
                            DateTime agentStart = DateTime.Now;

                            // The lock stops a thread from a later cycle from running an agent
                            // whose earlier run is still busy.
                            lock(agent) {
                                // Checking again inside the lock skips Run for threads that were
                                // waiting when the stop was requested.
                                if (!_cancelationRequester.Token.IsCancellationRequested) {
                                    agent.ServiceController.Run();
                                }
                            }

                            double delta = (DateTime.Now - agentStart).TotalMilliseconds;
                            LOG.DebugFormat("Service agent {0} took {1}ms", agent.Name, delta);
                            if (delta > 100) {
                                LOG.WarnFormat("Agent {0} is doing too much work", agent.Name);
                            }
                        } catch (TaskCanceledException) {
                            // nothing
                        } catch (Exception e) {
                            LOG.WarnFormat("Exception while running agent {0}: {1}", agent.Name, e.StackTrace);
                        }

                        // Release comes after catches that swallow every exception, so each
                        // acquired slot is returned.
                        semaphore.Release();
                    } );
                    threads.Add(thread);
                    thread.Start();
                });

                LOG.DebugFormat("Running service agents took {0}ms", (DateTime.Now - start).TotalMilliseconds);

                // A cancellation ends the wait early so the loop condition can see the
                // cancellation and exit.
                _cancelationRequester.Token.WaitHandle.WaitOne(_delay);
            }

            // Joining lets RequestStop's Wait end only once no agent thread remains.
            threads.ForEach(t => t.Join());
        }
    }
}
