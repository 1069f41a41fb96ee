/// <summary>
/// A unit of work that JALVIRIOThreadManager runs on a worker thread or the main thread.
/// </summary>
public interface JALVIRIOJob
{
	void RunJob(bool isWorkerThread);
}
