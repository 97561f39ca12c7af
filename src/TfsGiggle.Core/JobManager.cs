/*
 * A singleton that keeps a persistent store of changeset-indexing jobs and a blocking queue that
 * one background task consumes. Open creates the job store, the index model and statistics under a
 * data directory, starts the consumer, then re-queues unfinished jobs and starts an hourly sweep
 * that prunes old or much-retried jobs. For each dequeued job, the consumer fetches the changeset
 * and schedules one add or delete task per supported file, all sharing one index writer. It waits
 * for those tasks, records the outcome through SetStatus and commits the writer. Open must run
 * before AddJob, IndexModel or the sweep are used, because _jobs and _indexModel stay null until
 * then.
 */
using Microsoft.Isam.Esent.Collections.Generic;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lucene.Net.Index;
using NLog;
using System.Timers;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace TfsGiggle.Core
{
	public sealed class JobManager : IDisposable
	{
		private static readonly LoggerWithEventId _logger = (LoggerWithEventId)LogManager.GetCurrentClassLogger(typeof(LoggerWithEventId));
		/// <summary>
		/// The private constructor does nothing, so the first read of Instance creates an empty
		/// manager, and all setup waits for Open.
		/// </summary>
		private static readonly Lazy<JobManager> _instance = new Lazy<JobManager>(() => new JobManager());
		/// <summary>
		/// The interval is one hour in milliseconds (3,600,000), so the first sweep happens an hour
		/// after Open, not at start.
		/// </summary>
		private readonly System.Timers.Timer _jobInspectorTimer = new System.Timers.Timer(TimeSpan.FromHours(1).TotalMilliseconds);
		/// <summary>
		/// An unbounded hand-off between AddJob callers and the single consumer in
		/// ProcessChangesetQueue.
		/// </summary>
		private readonly BlockingCollection<Job> _changesetQueue = new BlockingCollection<Job>();
		/// <summary>
		/// This is keyed by Job.ID and holds every known job in any state, while the queue holds
		/// only work still to run.
		/// </summary>
		private static PersistentDictionary<string, Job> _jobs;
		private static IndexModel _indexModel;
		/// <summary>
		/// Until Open copies the caller's token this is the default token, which never signals
		/// cancellation.
		/// </summary>
		private CancellationToken _cancelToken;
		private Task _changesetQueueTask;

		private JobManager()
		{
		}

		public static JobManager Instance
		{
			get
			{
				return _instance.Value;
			}
		}

		public IndexModel IndexModel
		{
			get
			{
				return _indexModel;
			}
		}

		/// <summary>
		/// Runs on a timer thread. It stops between its two passes if cancellation was requested.
		/// </summary>
		private void OnInspectJobs(object state, ElapsedEventArgs args)
		{
			_logger.Trace("enter");

			if (_cancelToken.IsCancellationRequested)
			{
				_logger.Trace("Cancellation requested");
				return;
			}

			// For example, with MaxJobAgeInDays of 7, a job submitted 8 days ago is removed
			// whatever its status, and one submitted 6 days ago is kept.
			var jobsToDelete = _jobs.Values.Where(p => p.SubmittedDate.Value < DateTime.UtcNow.AddDays(-Settings.MaxJobAgeInDays));
			_logger.Trace("Removing {0} jobs that are older than {1} days", jobsToDelete.Count(), Settings.MaxJobAgeInDays);
			foreach (var job in jobsToDelete)
			{
				_logger.Trace("Removing job:{0}", job.ID);
				_jobs.Remove(job.ID);
			}
			_jobs.Flush();

			if (_cancelToken.IsCancellationRequested)
			{
				_logger.Trace("Cancellation requested");
				return;
			}

			// Every SetStatus call adds one to RetryCount, so a successful run adds two (Running,
			// then Success). With MaxJobRetries of 3, a job goes once its count reaches 4.
			var jobsWithRetriesGreaterThanMax = _jobs.Values.Where(p => p.RetryCount > Settings.MaxJobRetries);
			_logger.Trace("Removing {0} jobs with retries greater than {1}", jobsWithRetriesGreaterThanMax.Count(), Settings.MaxJobRetries);

			foreach (var job in jobsWithRetriesGreaterThanMax)
			{
				_logger.Trace("Removing job:{0}", job.ID);
				_jobs.Remove(job.ID);
			}

			_logger.Trace("exit");
		}

		/// <summary>
		/// Add jobs into the job-queue and restart any jobs that was running before we were terminated
		/// </summary>
		private void RestartJobs()
		{
			_logger.Trace("enter");

			// AutoReset makes the timer fire every hour rather than only once.
			_jobInspectorTimer.AutoReset = true;
			_jobInspectorTimer.Elapsed += OnInspectJobs;
			_jobInspectorTimer.Enabled = true;
			_jobInspectorTimer.Start();

			var statusCounts = _jobs.Values.GroupBy(p => p.Status).Select(myGroup => new { Key = myGroup.Key, StatusCount = myGroup.Count() });

			_logger.Trace("Status from persistent jobs:");
			foreach (var group in statusCounts)
			{
				_logger.Trace("   {0} Count:{1}", group.Key, group.StatusCount);
			}

			// Success jobs are not re-queued. Running jobs are ones that ExpandChangeset left
			// unfinished, by cancellation or an unavailable server. The internal AddJob only
			// queues them, since they are already stored.
			var jobs = JobsWithState(State.Running).Union(JobsWithState(State.Waiting)).Union(JobsWithState(State.Error));
			foreach (var job in jobs)
			{
				AddJob(job);
			}

			_logger.Trace("exit");
		}

		/// <summary>
		/// Task for processing changeset queue
		/// </summary>
		private void ProcessChangesetQueue()
		{
			_logger.Trace("enter");

			// This blocks while the queue is empty and ends only after Dispose calls
			// CompleteAdding and the queue drains. Jobs are expanded one at a time.
			foreach (Job job in _changesetQueue.GetConsumingEnumerable())
			{
				_logger.Trace("Processing job: {0} {1}", job.TeamProjectCollectionId, job.ChangesetId);
				if (string.IsNullOrWhiteSpace(job.ID))
				{
					//Should never happen ....
					ExpandChangeset(job);
				}
				else
				{
					ExpandChangeset(job);
				}
			}
		}

		// Returns the previous state
		private State SetStatus(string id, State newStatus)
		{
			return SetStatus(id, newStatus, null);
		}

		// Returns the previous state
		private State SetStatus(string id, State newStatus, string message)
		{
			// A blank id returns None at once, without touching statistics. An unknown id logs an
			// error but still refreshes the counters.
			_logger.Trace("id:{0} newStatus:{1} message:{2}", id, newStatus, message);

			if (string.IsNullOrWhiteSpace(id))
			{
				_logger.Trace("Job id is null or empty");
				return State.None;
			}

			var currentState = State.None;
			if (_jobs.ContainsKey(id))
			{
				var job = _jobs[id];
				currentState = job.Status;

				if (currentState == State.Running && newStatus == State.Running)
				{
					_logger.Warn("Job:{0} seems to have been previously scheduled. Submitted:{1} Changed:{2}", job.ID, job.SubmittedDate, job.ChangedDate);
				}

				job.Status = newStatus;
				job.ChangedDate = DateTime.UtcNow;
				job.ErrorMessage = message;
				job.RetryCount += 1;
				// Writing the job back under its id is what stores the changed fields in the
				// persistent dictionary.
				_jobs[id] = job;
			}
			else
			{
				_logger.Error("Job with id:{0} is not in the job-queue", id);
			}

			UpdateJobStatistics();
			_logger.Trace("exit");
			return currentState;
		}

		private void UpdateJobStatistics()
		{
			_logger.Trace("enter");
			// Each counter scans all stored jobs, so one status change makes four passes over the
			// store.
			Statistics.Instance.JobsRunning.Set(JobsWithStateCount(State.Running));
			Statistics.Instance.JobsError.Set(JobsWithStateCount(State.Error));
			Statistics.Instance.JobsSuccess.Set(JobsWithStateCount(State.Success));
			Statistics.Instance.JobsWaiting.Set(JobsWithStateCount(State.Waiting));

			_logger.Trace("exit");
		}

		private State GetStatus(string id)
		{
			_logger.Trace("id:{0}", id);

			// An unknown id gives None, the same value SetStatus returns for a missing job.
			if (_jobs.ContainsKey(id))
			{
				return _jobs[id].Status;
			}

			return State.None;
		}

		private Job[] JobsWithState(State state)
		{
			return _jobs.Values.Where(p => p.Status == state).ToArray();
		}

		private int JobsWithStateCount(State state)
		{
			return _jobs.Values.Where(p => p.Status == state).Count();
		}

		private void ExpandChangeset(Job job)
		{
			_logger.Trace("task:{0}", job.ID);

			if (_cancelToken.IsCancellationRequested)
			{
				_logger.Trace("Cancellation requested");
				return;
			}

			// From here, returns before the catch block leave the job Running. It is re-queued
			// only by RestartJobs at the next Open.
			SetStatus(job.ID, State.Running);
			var versionControlServer = TfsSourceControl.Instance.GetVersionControlServer(job.TeamProjectCollectionId);
			if (versionControlServer == null)
			{
				// This normally happens with permission problems when TFS is accessed or when TFS is temporarely offline
				_logger.Warn("Tfs services are currently unavailable"); 
				return;
			}

			if (_cancelToken.IsCancellationRequested)
			{
				_logger.Trace("Cancellation requested");
				return;
			}

			var tasks = new List<Task>();
			try
			{
				var stopWatch = new Stopwatch();
				stopWatch.Start();

				// File tasks are started through this scheduler, whose limit comes from
				// MaxNumberOfTasksToProcessChangeset.
				var scheduler = new LimitedConcurrencyLevelTaskScheduler(Settings.MaxNumberOfTasksToProcessChangeset);
				var factory = new TaskFactory(scheduler);
				using (var writer = IndexModel.GetIndexWriter())
				{
					// The second argument asks for the changes to be loaded, so Changes is filled.
					// The third skips download information, which indexing by server path does not
					// need.
					var changeset = versionControlServer.GetChangeset(job.ChangesetId, true, false);
					_logger.Trace("There seems to be {0} changes in changeset {1}", changeset.Changes.Length, job.ChangesetId);
					int filesIndexed = 0;
					foreach (var change in changeset.Changes)
					{
						if (_cancelToken.IsCancellationRequested)
						{
							_logger.Trace("Cancellation requested");
							// The file tasks already queued use the writer, so they finish before the
							// using block disposes it. The job stays Running for RestartJobs.
							Task.WaitAll(tasks.ToArray());
							return;
						}

						// Skipped files are not counted in filesIndexed and get no task.
						if (!IndexModel.IsSupportedFileExtension(change.Item.ServerItem))
						{
							_logger.Trace("Filetype {0} is not indexed", change.Item.ServerItem);
							continue;
						}

						tasks.Add(CreateProcessFileTask(factory, writer, job.TeamProjectCollectionId, change));
						filesIndexed++;
					}

					var tasksArray = tasks.ToArray();
					_logger.Trace("Waiting for {0} index tasks", tasksArray.Length);
					// If any file task faulted, WaitAll throws. The catch block then marks the job
					// Error, and Commit is never reached.
					Task.WaitAll(tasksArray);
					// Success is set before Commit. If Commit throws, the catch block overwrites
					// it with Error.
					SetStatus(job.ID, State.Success);

					Statistics.Instance.NumberOfChangesetsExpanded.Add(1);
					IndexModel.Commit(writer);
					stopWatch.Stop();
					// This is integer division, so a run of 2,500 ms is logged as 2 seconds.
					_logger.Trace("Added/Deleted {0} files in {1} seconds with {2} tasks", filesIndexed,
						stopWatch.ElapsedMilliseconds / 1000, tasksArray.Length);
				}
			}
			catch (Exception ex)
			{
				_logger.ErrorExceptionWithEventId(EventId.ExpandChangeset, "exception caught", ex);
				SetStatus(job.ID, State.Error, ex.ToString());
			}

			_logger.Trace("exit");
		}

		/// <summary>
		/// Create a unit of work that can be executed by a TPL task
		/// </summary>
		private Task CreateProcessFileTask(TaskFactory factory, IndexWriter writer, string teamProjectCollectionId, IChange change)
		{
			_logger.Trace("enter");

			// The test is on a flag, so any change type that includes Delete, even combined with
			// other flags, removes the item. Edits, adds and all other types re-add it.
			if ((change.ChangeType & ChangeType.Delete) == ChangeType.Delete)
			{
				// The lambda captures the writer, so it must stay open until the task ends. The
				// WaitAll calls in ExpandChangeset ensure that.
				return factory.StartNew(() => _indexModel.Delete(writer, teamProjectCollectionId, change.Item.ServerItem));
			}

			return factory.StartNew(() => _indexModel.Add(writer, teamProjectCollectionId, change.Item.ServerItem));
		}

		private void Dispose(bool disposing)
		{
			_logger.Trace("disposing");

			if (disposing)
			{
				// The consumer leaves the queue once adding is completed, and it is waited for before
				// the index and the queue it uses are disposed.
				_changesetQueue.CompleteAdding();
				if (_changesetQueueTask != null)
				{
					// This blocks until the current job returns, so cancelling the token before
					// Dispose shortens the wait.
					_changesetQueueTask.Wait();
				}

				if (_indexModel != null)
				{
					// The index goes before the job store, after the consumer that writes through
					// it has stopped.
					_indexModel.Dispose();
				}

				if (_changesetQueue != null)
				{
					_changesetQueue.Dispose();
				}

				if (_jobInspectorTimer != null)
				{
					_jobInspectorTimer.Dispose();
				}

				if (_jobs != null)
				{
					_jobs.Dispose();
				}
			}
		}

		/// <summary>
		/// Remove job from queue
		/// </summary>
		/// <param name="id"></param>
		internal void DeleteJob(string id)
		{
			// This removes the job from the store only. A copy already queued is still expanded,
			// and SetStatus then logs it as missing.
			_jobs.Remove(id);
		}

		/// <summary>
		/// Add a job to the queue
		/// </summary>
		/// <param name="job"></param>
		internal void AddJob(Job job)
		{
			_logger.Trace("{0} {1}", job.TeamProjectCollectionId, job.ChangesetId);
			// The job is not written to _jobs here, so it must already be stored, as those
			// re-queued by RestartJobs are.
			_changesetQueue.Add(job);
		}

		/// <summary>
		/// Add a job to the queue
		/// </summary>
		/// <param name="teamProjectCollectionId"></param>
		/// <param name="changesetId"></param>
		public void AddJob(string teamProjectCollectionId, int changesetId)
		{
			_logger.Trace("teamProjectCollectionId:{0} changesetId:{1}", teamProjectCollectionId, changesetId);
			// The job gets its ID and is stored in _jobs before it is queued, so SetStatus,
			// RestartJobs and the hourly sweep see it.
			var job = new Job(teamProjectCollectionId, changesetId);
			_jobs[job.ID] = job;
			_changesetQueue.Add(job);
		}

		public void Open(string dataDirectory, ITfsConfigurationServer tfsConfigurationServer, CancellationToken cancelToken)
		{
			if (string.IsNullOrWhiteSpace(dataDirectory))
			{
				throw new ArgumentNullException("dataDirectory");
			}

			if (tfsConfigurationServer == null)
			{
				throw new ArgumentNullException("tfsConfigurationServer");
			}

			_logger.Trace("dataDirectory:{0} tfsUri:{1}", dataDirectory, tfsConfigurationServer);

			try
			{
				// The job store lives in the "Jobs" folder under the data directory, so jobs
				// survive a restart.
				_jobs = new PersistentDictionary<string, Job>(Path.Combine(dataDirectory, "Jobs"));
				_logger.Trace("{0} persisted jobs in Jobs", _jobs.Count);

				// Open Index
				_indexModel = new IndexModel(Path.Combine(dataDirectory, "Index"), new MultiLanguageAnalyzer(), tfsConfigurationServer, cancelToken);

				Statistics.Instance.Open(Path.Combine(dataDirectory, "Statistics"));
				Statistics.Instance.NumberOfDocuments.Set(this.IndexModel.NumberOfDocuments);

				// The token is set before the consumer starts, so the first job already sees the
				// caller's token.
				_cancelToken = cancelToken;

				//Lets get the party started. First task start processing changesets in queue
				_changesetQueueTask = Task.Factory.StartNew(() => ProcessChangesetQueue());

				//Add Jobs in the queue
				RestartJobs();
			}
			catch (Exception ex)
			{
				_logger.ErrorExceptionWithEventId(EventId.JobManagerOpen, "Exception caught", ex);
				// The exception is rethrown so the caller sees the failure. Fields assigned before
				// the throw keep their values.
				throw;
			}

			_logger.Trace("exit");
		}

		public void Dispose()
		{
			_logger.Trace("enter");
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public string GetStatistics()
		{
			return Statistics.Instance.ToString();
		}
	}
}
