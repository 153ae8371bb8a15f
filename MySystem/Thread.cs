/*
 * Runs a delegate on one background worker, once per Kick. The worker waits on StartEvent, calls
 * the method and then sets EndEvent. Join blocks on EndEvent only if a Kick came since the last
 * Join, so each Kick pairs with at most one wait.
 */
using System.Threading;

namespace MySystem
{
	/// <summary>
	/// スレッドのkick、killを管理
	/// </summary>
	public class SignalThread
	{
		public delegate void WorkerMethod();

		private Thread thread;
		private AutoResetEvent StartEvent;
		private AutoResetEvent EndEvent;
		private bool end_first;
		private int affinity_cpu;
		private bool isKick;

		private WorkerMethod method;


		/// <summary>
		/// スレッドの生成
		/// </summary>
		/// <param name="method">スレッド内で実行するメソッド</param>
		/// <param name="end_first">初めは動作しない</param>
		/// <param name="affinity_cpu">指定のCPUだけを使う</param>
		public SignalThread(WorkerMethod method, bool end_first, int affinity_cpu)
		{
			Construct(method, end_first, affinity_cpu);
		}

		public SignalThread(WorkerMethod method, bool end_first)
		{
			Construct(method, end_first, -1);
		}

		private void Construct(WorkerMethod method, bool end_first, int affinity_cpu)
		{
			this.affinity_cpu = affinity_cpu;
			this.end_first = end_first;
			isKick = false;
			StartEvent = new AutoResetEvent(false);
			EndEvent = new AutoResetEvent(false);
			this.method = method;
			thread = new Thread(new ThreadStart(WorkerThread));
			thread.IsBackground = true;
			thread.Start();
		}

		private void WorkerThread()
		{
			// A negative index leaves affinity unset; otherwise the worker is pinned to that one
			// processor.
			if (affinity_cpu >= 0)
			{
				Thread.CurrentThread.SetProcessorAffinity(new int[] { affinity_cpu });
			}
			// With end_first the end signal starts set once. Each Join then consumes the signal of
			// the previous run, so the caller stays one run behind the worker.
			if (end_first)
			{
				EndEvent.Set();
			}
			while (true)
			{
				StartEvent.WaitOne();
				method(); // スレッド同期を行うメソッド
				EndEvent.Set();
			}
		}

		/// <summary>
		/// スレッドの同期開放
		/// </summary>
		public void Kick()
		{
			StartEvent.Set();
			isKick = true;
		}

		/// <summary>
		/// スレッドの終了まで待つ
		/// </summary>
		public void Join()
		{
			if (isKick)
			{
				EndEvent.WaitOne();
				isKick = false;
			}
		}
	}

	public class WM
	{
		static public void Add(Microsoft.Xna.Framework.Color color)
		{
		}
	}
}
