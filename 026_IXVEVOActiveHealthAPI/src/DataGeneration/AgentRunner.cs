/*
 * Runs each loaded agent on its own thread, with a semaphore capping how many run at once, and
 * gathers what they report through the nested DataClassCollector. Run first records a machine
 * description (the Unit) in its history, then starts the agents, waits for them and flushes the
 * remaining data. The collector numbers each data class within its type and batches published ones
 * into JSON files written on background threads. It moves each agent's data into that agent's
 * history file once the estimated size grows large, or on the final flush. Run returns the JSON
 * files written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IXVEVO.ActiveHealth.API.Agents;
using IXVEVO.ActiveHealth.API.History;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Commons.Utils;
using log4net;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.API.DataGeneration
{
	public class AgentRunner
	{
		private readonly IAgentLoader _agentLoader;
		private List<DataClass> _dataClasses;
		private Semaphore _agentSemaphore;
		private int _maxConcurrentAgents;
		private int _maxHistoryFileSize;
		private readonly List<string> _agentResult;
		private Unit _unit;
		private DataClassCollector _collector;
		private static readonly ILog LOG;

		private static readonly string HISTORY_FORMAT;

		/// <summary>
		/// Write-only from outside. When set, Run applies it to the freshly built Unit, after
		/// BuildUnit has already compared that Unit with history.
		/// </summary>
		public IUnitTransformer UnitTransformer
		{
			private get;
			set;
		}

		/// <summary>
		/// Run reads this to size the semaphore, so it must be at least 1 by then; Semaphore
		/// rejects a maximum below 1.
		/// </summary>
		public int MaxConcurrentAgents
		{
			get
			{
				return this._maxConcurrentAgents;
			}
			set
			{
				this._maxConcurrentAgents = value;
			}
		}

		public int MaxHistoryFileSize
		{
			get
			{
				return this._maxHistoryFileSize;
			}
			set
			{
				AgentRunner.LOG.DebugFormat("Setting MaxHistoryFileSize to {0}", value);
				this._maxHistoryFileSize = value;
			}
		}

		static AgentRunner()
		{
			AgentRunner.LOG = LogManager.GetLogger(typeof(AgentRunner));
			AgentRunner.HISTORY_FORMAT = string.Concat(ActiveHealthConstants.HistoryFolder, "\\{1}.json");
		}

		public AgentRunner(IAgentLoader customAgentLoader)
		{
			this._dataClasses = new List<DataClass>();
			this._maxConcurrentAgents = Environment.ProcessorCount;
			// 10485760 bytes is 10 MiB; the concurrency limit defaults to the processor count.
			this._maxHistoryFileSize = 10485760;
			this._agentResult = new List<string>();
			this._agentLoader = customAgentLoader;
		}

		public AgentRunner() : this(new DefaultAgentLoader())
		{
		}

		private FileInfo FindStateFileForAgent(Agent agent)
		{
			// One state file per agent class, named by its full type name plus .dat; its folder is
			// created if absent before the file is passed to CollectNewDataClasses.
			FileInfo fileInfo = new FileInfo(Path.Combine(ActiveHealthConstants.AgentStateFolder, string.Concat(agent.GetType().FullName, ".dat")));
			if (!fileInfo.Directory.Exists)
			{
				fileInfo.Directory.Create();
			}
			return fileInfo;
		}

		public List<FileInfo> Run()
		{
			this._unit = this.BuildUnit();
			if (this.UnitTransformer != null)
			{
				this.UnitTransformer.Transform(this._unit);
			}
			// The collector must exist before any agent thread starts, since QueryAgentDelegate
			// calls it, and it reads _unit when writing files.
			this._collector = new DataClassCollector(this, this._maxHistoryFileSize);
			(new DirectoryInfo(ActiveHealthConstants.AgentStateFolder)).Create();
			AgentRunner.LOG.InfoFormat("Setting up semaphore to {0} concurrent agents...", this._maxConcurrentAgents);
			this._agentSemaphore = new Semaphore(this._maxConcurrentAgents, this._maxConcurrentAgents);
			List<Thread> threads = new List<Thread>();
			List<Agent> agents = this._agentLoader.LoadAgents();
			agents.ForEach((Agent agent) => {
				// Takes a slot before starting each thread, and QueryAgentDelegate returns it.
				// With 4 slots and 10 agents, this loop blocks at the fifth agent until one of
				// them finishes.
				this._agentSemaphore.WaitOne();
				Thread thread = new Thread(new ParameterizedThreadStart(this.QueryAgentDelegate));
				threads.Add(thread);
				thread.Start(agent);
			});
			threads.ForEach((Thread thread) => thread.Join());
			// Flush runs only after every agent thread has joined, so the last partial batch and
			// all remaining history are written once.
			this._collector.Flush();
			EventLogUtils.WriteEntryInEvents(string.Format("Agents finished running. {0} total new dataclasses:\n{1}", this._dataClasses.Count, string.Join("\n", this._agentResult.ToArray())), EventLogEntryType.Information, WindowsEventCodes.AGENTRUNNER_SUCCESS);
			return this._collector.SerializedFiles;
		}

		private void QueryAgentDelegate(object agentObj)
		{
			Agent agent = (Agent)agentObj;
			AgentRunner.LOG.InfoFormat("Querying agent {0} for new data classes...", agent.Name);
			try
			{
				// Resets this agent's list and its type's counter to zero, so the count read after
				// collection is what this run produced.
				this._collector.InitializeAgent(agent);
				DateTime uTCNow = DateTime.UtcNow;
				FileInfo fileInfo = this.FindStateFileForAgent(agent);
				agent.CollectNewDataClasses(fileInfo, this._collector);
				TimeSpan dateTime = DateTime.UtcNow - uTCNow;
				int item;
				lock (this._collector.TotalNumberOfDataClassesOfType)
				{
					item = this._collector.TotalNumberOfDataClassesOfType[agent.DataClassType];
				}
				if (item <= 0)
				{
					AgentRunner.LOG.InfoFormat("Agent {0} returned no new data classes.", agent.Name);
					lock (this._agentResult)
					{
						this._agentResult.Add(string.Format(" * {0}: no new dataclass in {1}ms", agent.Name, (int)dateTime.TotalMilliseconds));
					}
				}
				else
				{
					AgentRunner.LOG.InfoFormat("Agent {0} returned {1} new data classes in {2}ms.", agent.Name, item, dateTime.TotalMilliseconds);
					lock (this._agentResult)
					{
						// Adds "es" only above one: 1 gives "1 dataclass" and 3 gives "3
						// dataclasses".
						object[] name = new object[] { agent.Name, item, (item > 1 ? "es" : ""), (int)dateTime.TotalMilliseconds };
						this._agentResult.Add(string.Format(" * {0}: {1} dataclass{2} in {3}ms", name));
					}
				}
			}
			catch (Exception exception)
			{
				AgentRunner.LOG.WarnFormat("Agent {0} threw an exception: {1}", agent.Name, exception);
				// The error is reported under the agent's own event code. The catch swallows the
				// exception, so the semaphore release below is still reached.
				EventLogUtils.WriteEntryInEvents(string.Format("Agent {0} threw an exception: {1}", agent.Name, exception.ToString()), EventLogEntryType.Error, agent.DefaultErrorCode);
			}
			this._agentSemaphore.Release();
		}

		private Unit BuildUnit()
		{
			// Describes the current machine. It is appended to the Unit history only when that
			// history is empty or its last entry does not equal it, so runs on an unchanged
			// machine add nothing.
			Unit @default = Unit.CreateDefault();
			HistoryFile historyFile = HistoryFile.FileForNameAndType("Unit", typeof(Unit), this._maxHistoryFileSize);
			historyFile.LoadFromFile(false);
			if (historyFile.DeserealizedList.Count == 0)
			{
				historyFile.AppendToFile(new List<Unit>() { @default });
			}
			else
			{
				Unit item = (Unit)historyFile.DeserealizedList[historyFile.DeserealizedList.Count - 1];
				if (!item.Equals(@default))
				{
					historyFile.AppendToFile(new List<Unit>() { @default });
				}
			}
			return @default;
		}

		public void Dispose()
		{
			// Valid only after Run, which creates the semaphore.
			this._agentSemaphore.Close();
		}



		private class DataClassCollector : IDataClassCollector
		{
			/// <summary>
			/// Estimated JSON size of one data class, used to turn item counts into byte estimates.
			/// </summary>
			private const int AVERAGE_BYTES_PER_EVENT = 465;

			private const int MAX_FILE_SIZE = 2097152;

			private AgentRunner _runner;

			private int _maxHistoryFileSize;

			private int _fileCount;

			private readonly List<Thread> _serializingThreads;

			public Dictionary<Type, int> TotalNumberOfDataClassesOfType
			{
				get;
				private set;
			}

			public Dictionary<Agent, List<DataClass>> DataClassesOfAgent
			{
				get;
				private set;
			}

			public List<DataClass> DataClassesCollected
			{
				get;
				private set;
			}

			public List<FileInfo> SerializedFiles
			{
				get;
				private set;
			}

			public DataClassCollector(AgentRunner runner, int maxHistorySize)
			{
				this._serializingThreads = new List<Thread>();
				this.DataClassesOfAgent = new Dictionary<Agent, List<DataClass>>();
				this.TotalNumberOfDataClassesOfType = new Dictionary<Type, int>();
				this.DataClassesCollected = new List<DataClass>();
				this.SerializedFiles = new List<FileInfo>();
				this._runner = runner;
				this._maxHistoryFileSize = maxHistorySize;
			}

			public void Collect(Agent collectorAgent, DataClass dataClass, bool canPublish = true)
			{
				List<DataClass> dataClasses = null;
				lock (this.TotalNumberOfDataClassesOfType)
				{
					Type type = dataClass.GetType();
					// The indexer needs the data class's exact runtime type to have been
					// registered by InitializeAgent, or it throws KeyNotFoundException. Instance
					// gets the 1-based running number within that type.
					int count = this.TotalNumberOfDataClassesOfType[type] + 1;
					this.TotalNumberOfDataClassesOfType[type] = count;
					dataClass.Instance = new int?(count);
				}
				lock (this.DataClassesOfAgent)
				{
					// Every data class goes to the agent's history list, even when canPublish is
					// false and it is left out of the JSON batches.
					this.DataClassesOfAgent[collectorAgent].Add(dataClass);
				}
				lock (this._runner._dataClasses)
				{
					this._runner._dataClasses.Add(dataClass);
				}
				if (canPublish)
				{
					lock (this.DataClassesCollected)
					{
						this.DataClassesCollected.Add(dataClass);
						// 1887436.8 is 90% of MAX_FILE_SIZE (2 MiB). At 465 bytes each, a batch is
						// cut when the list reaches 4060 items (4060 × 465 = 1887900).
						if (this.DataClassesCollected.Count * AVERAGE_BYTES_PER_EVENT > 1887436.8)
						{
							// The batch is copied and the list cleared under the lock, while the
							// slow write happens outside it.
							dataClasses = new List<DataClass>(this.DataClassesCollected);
							this.DataClassesCollected.Clear();
						}
					}
				}
				if (dataClasses != null)
				{
					this.SerializeListToFile(dataClasses, false);
				}
			}

			private void SerializeListToFile(List<DataClass> fullList, bool forceHistoryUpdate = false)
			{
				if (fullList.Count == 0 && !forceHistoryUpdate)
				{
					return;
				}
				// Serialization runs on its own thread so the agent calling Collect is not
				// blocked; Flush later joins every such thread.
				Thread thread = new Thread(() => {
					if (fullList.Count > 0)
					{
						Event @event = new Event()
						{
							DataClasses = fullList,
							Unit = this._runner._unit
						};
						// Each file holds one Event with the batch and the current Unit; null
						// properties are left out.
						string str = JsonConvert.SerializeObject(@event, Formatting.Indented, new JsonSerializerSettings()
						{
							NullValueHandling = NullValueHandling.Ignore
						});
						FileInfo fileInfo = null;
						lock (this)
						{
							// The counter is incremented under a lock, so concurrent writers get
							// distinct file numbers even when their timestamps match.
							this._fileCount = this._fileCount + 1;
							fileInfo = new FileInfo(string.Format("{0}/JSON Files/ActiveHealth_{1}_{2}.json", ActiveHealthConstants.CommonDataFolderPath, TimeUtils.UtcNowTimestamp(), this._fileCount));
						}
						AgentRunner.LOG.InfoFormat("Serializing to file {0}", fileInfo.FullName);
						fileInfo.Directory.Create();
						File.WriteAllText(fileInfo.FullName, str);
						lock (this.SerializedFiles)
						{
							this.SerializedFiles.Add(fileInfo);
						}
					}
					lock (this.DataClassesOfAgent)
					{
						foreach (KeyValuePair<Agent, List<DataClass>> keyValuePair in this.DataClassesOfAgent)
						{
							List<DataClass> dataClasses = null;
							// 1048576 is 1 MiB. An agent's pending history is moved once it
							// exceeds 2255 items (2256 × 465 = 1049040), or always on a forced
							// flush. This check runs when some batch file is written or on a forced flush.
							if (forceHistoryUpdate || keyValuePair.Value.Count * AVERAGE_BYTES_PER_EVENT > 1048576)
							{
								dataClasses = new List<DataClass>(keyValuePair.Value);
								keyValuePair.Value.Clear();
							}
							if (dataClasses != null && dataClasses.Count > 0)
							{
								AgentRunner.LOG.InfoFormat("Updating history for agent {0}", keyValuePair.Key.Name);
								HistoryFile.FileForAgent(keyValuePair.Key, this._maxHistoryFileSize).AppendToFile(dataClasses);
							}
						}
					}
				});
				lock (this._serializingThreads)
				{
					this._serializingThreads.Add(thread);
				}
				thread.Start();
			}

			public void Flush()
			{
				// Passes the live list with forceHistoryUpdate set, then waits on every writer
				// thread, including the one just started.
				this.SerializeListToFile(this.DataClassesCollected, true);
				this._serializingThreads.ForEach((Thread thread) => thread.Join());
			}

			public void InitializeAgent(Agent agent)
			{
				lock (this.DataClassesOfAgent)
				{
					// Replaces any earlier list for this agent, so history gathered before a reset
					// is discarded.
					this.DataClassesOfAgent[agent] = new List<DataClass>();
				}
				lock (this.TotalNumberOfDataClassesOfType)
				{
					this.TotalNumberOfDataClassesOfType[agent.DataClassType] = 0;
				}
			}
		}
	}
}
