/*
 * Runs queued jobs on a static pool of worker threads and tracks separately started named threads.
 * AddJobToQueue reserves a ring-buffer slot by compare-exchange, stores the job and releases a
 * shared semaphore once. Each worker woken by that semaphore scans the queues until it has run one
 * job. Init must run before any other call, since it creates the queues, semaphore and workers
 * that everything else reads. End clears Running, waits briefly, then joins and aborts both the
 * pool and the standalone threads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class JALVIRIOThreadManager
{
	public class JALVIRIOThread
	{
		public int threadId;
		public bool working;
		public Thread thread;

		public JALVIRIOThread(int id)
		{
			threadId = id;
			thread   = new Thread(new ThreadStart(JALVIRIOThreadManager.ProcessNextJobQueue));
			
			thread.Name     = "SEGTM " + id.ToString();
			thread.Priority = System.Threading.ThreadPriority.Highest;
			
			thread.Start();
		}
	}

	/// <summary>
	/// Ring buffer of JobQueueSize slots: equal read and write indexes mean empty, and writers stop
	/// one slot short of the reader, so at most JobQueueSize - 1 jobs wait.
	/// </summary>
	public class JALVIRIOJobQueue
	{
		public JALVIRIOJob[] JobQueue;

		public int NextJobToRead;
		public int NextJobToWrite;

		public JALVIRIOJobQueue()
		{
			JobQueue = new JALVIRIOJob[JobQueueSize];
		}

		/// <summary>
		/// Returns true after running one job, and sets fail when the queue is empty or another
		/// thread claimed the slot first. The index wraps at the end, so reading 9999 moves it to
		/// 0.
		/// </summary>
		public bool RunJob(ref bool fail)
		{
			if (NextJobToRead == NextJobToWrite)
			{
				fail = true;
				return false;
			}
			
			int readValue		  = NextJobToRead;
			int nextPos           = (readValue + 1) % JobQueueSize;
			int compareJobToRead = Interlocked.CompareExchange(ref NextJobToRead, nextPos, readValue);
			if (compareJobToRead == readValue)
			{
				JALVIRIOJob job = JobQueue[compareJobToRead];
				// Writers advance NextJobToWrite before storing the job, so a slot claimed here
				// may still be null; this spins until the store is seen.
				while (job == null)
				{
					job = JobQueue[compareJobToRead];
					continue;
				}
				JobQueue[compareJobToRead] = null;
				job.RunJob(true);
				job = null;
				fail = false;
				return true;
			}
			fail = true;
			return false;
		}
	}
	
	public static bool Running = false;

	public static JALVIRIOThread[] Threads;
	public static int 		  NumThreads = 0;
	private const  int			  MinThreads = 1;
	private const  int			  MaxThreads = 10000;

	public static int	 NumJobQueues = 0;
	public static JALVIRIOJobQueue[] JobQueues;
	public const int		  JobQueueSize = 10000;
	
	private const bool 		  ShutdownThreadsOnExit = true;

	public static Semaphore semaphore;

	public static long NumJobsStarted   = 0;
	public static long NumJobsCompleted = 0;
	public static long NumJobsAdded     = 0;
	
	public static void Init(int numLessThreadsThanSystem, int numJobQueues)
	{
		Running = true;
		NumJobQueues = numJobQueues;
		
		JobQueues = new JALVIRIOJobQueue[NumJobQueues];
		for (int i = 0; i < NumJobQueues; ++i)
		{
			JobQueues[i] = new JALVIRIOJobQueue();
		}
		
		// Holds one count per job that can be queued, plus one; as each queue holds at most
		// JobQueueSize - 1 jobs, releases stay under this maximum.
		semaphore = new Semaphore(0, (NumJobQueues * JobQueueSize) + 1);
		
		// For example, 8 processors minus 2 gives 6 threads, while 1 processor minus 2 gives -1,
		// which is clamped up to 1.
		NumThreads = Mathf.Clamp(Environment.ProcessorCount - numLessThreadsThanSystem, MinThreads, MaxThreads);

		Debug.Log("Num threads for JALVIRIOThreadManager " + NumThreads.ToString());
		
		Threads = new JALVIRIOThread[NumThreads];
		
		for (int i = 0; i < NumThreads; ++i)
		{
			Threads[i] = new JALVIRIOThread(i);
		}
	}

	public static void End()
	{
		Running = false;
		
		// Workers get up to 1000 ms of wall-clock time to clear their working flags.
		long nowTime     = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
		long currentTime = nowTime;
		long waitTime    = 1000;
		
		bool allFinished = true;
		while ((currentTime - nowTime) < waitTime)
		{
			allFinished = true;
			for (int i = 0; i < NumThreads; ++i)
			{
				if (Threads[i] != null)
				{
					if (Threads[i].working)
					{
						allFinished = false;
						break;
					}
				}
			}

			if (allFinished)
			{
				break;
			}

			currentTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
		}
		
		for (int i = 0; i < NumThreads; ++i)
		{
			if (Threads[i] != null && ((Threads[i]).thread != null))
			{
				((Threads[i]).thread).Join(10);
			}
		}
		
		Thread.Sleep(20);
		
		for (int i = 0; i < NumThreads; ++i)
		{
			if (Threads[i] != null &&  (Threads[i].thread) != null)
			{
				// Abort throws PlatformNotSupportedException on runtimes without thread abort; it
				// is ignored so shutdown continues.
				try { ((Threads[i]).thread).Abort(); } catch (PlatformNotSupportedException) { }
			}
		}

	
		if (StandaloneThreads.Count > 0)
		{
			var enummy = StandaloneThreads.GetEnumerator();
			while (enummy.MoveNext())
			{
				if (enummy.Current.Value != null)
				{
					enummy.Current.Value.Join(10);

					if (enummy.Current.Value != null)
					{
						try { enummy.Current.Value.Abort(1); } catch (PlatformNotSupportedException) { }
					}

				}
			}

			enummy.Dispose();
			StandaloneThreads.Clear();
		}
	}

	public static bool AddJobToQueue(int queueIndex, JALVIRIOJob job)
	{
		if (!Running)
		{
			return false;
		}

		bool succeeded = false;
		while (!succeeded)
		{
			int writeValue = JobQueues[queueIndex].NextJobToWrite;
			int nextPos    = (writeValue + 1) % JobQueueSize;
			
			// The queue is full when the next write would reach the read index, which keeps full
			// distinct from empty.
			if (nextPos == JobQueues[queueIndex].NextJobToRead)
			{
				return false;
			}
			
			// Now increment the NextJobToWrite to show we're using it.
			int jobPosition = Interlocked.CompareExchange(ref JobQueues[queueIndex].NextJobToWrite, nextPos, writeValue);
			if (jobPosition == writeValue)
			{
				JobQueues[queueIndex].JobQueue[jobPosition] = job;
				
				succeeded = true;
				
				// Each stored job adds one semaphore count, which a single worker consumes.
				semaphore.Release();
				return true;
			}
		}

		return false;
	}
	
	public static void NullAllJobs()
	{
		for (int queue = 0; queue < NumJobQueues; queue++)
		{
			JALVIRIOJobQueue Queue = JobQueues[queue];

			var length = Queue.JobQueue.Length;
			for (int i = 0; i < length; i++)
			{
				Queue.JobQueue[i] = null;
			}
		}
	}

	public static void ProcessNextJobQueue()
	{
		while (Running)
		{
			semaphore.WaitOne();
			
			// RunJob writes its failure flag into hasJob, so after a pass where every queue was
			// empty or contended, hasJob is true and the scan repeats; running a job ends it.
			bool hasJob     = true;
			while (hasJob)
			{
				for (int queue = 0; queue < NumJobQueues; ++queue)
				{
					if (JobQueues[queue].RunJob(ref hasJob))
					{
						hasJob = false;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Keyed by thread name. A duplicate name makes StartStandaloneThread log an error and return
	/// null, and End empties the registry.
	/// </summary>
	private static readonly Dictionary<string, Thread>	StandaloneThreads = new Dictionary<string, Thread>();
	
	public static Thread StartStandaloneThread(string threadName, ParameterizedThreadStart threadMethod, object parameter)
	{
		if (StandaloneThreads.ContainsKey(threadName))
		{
			Debug.LogError("Aborting StartStandaloneThread method. A thread with name " + threadName + " already exists in the Standalone thread list");
			
			return null;
		}

		StandaloneThreads[threadName] = new Thread(threadMethod);

		StandaloneThreads[threadName].Name     = threadName;
		StandaloneThreads[threadName].Priority = System.Threading.ThreadPriority.Highest;
		
		StandaloneThreads[threadName].Start( parameter );
		
		return StandaloneThreads[threadName];
	}
}
