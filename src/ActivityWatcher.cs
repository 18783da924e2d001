using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

using NLog;

using MainWindow = ACDMiniClient.MainWindow;


namespace ACDMiniClient
{
	class ActivityWatcher
	{
		private static Logger logger;

		static ActivityWatcher()
		{
			logger = NLog.LogManager.GetCurrentClassLogger();

			IObservable<long> interval = Observable.Interval(TimeSpan.FromSeconds(15));
			var cts = new CancellationTokenSource();
			Action workAction = delegate
			{
				if (Shutdown.IsShuttingDown())
					return;

				try
				{
					TimeSpan difference = DateTime.UtcNow - ResourceRequestHandler.LastRequestDateTime;
					int secondsDiff = Convert.ToInt32(difference.TotalMilliseconds / 1000);
					if (secondsDiff > 2 * 60)
					{
						Config.StatusChangeOnStartClient = false;
						logger.Info("MainWindowSingleton.RefreshBrowser() at: {0}, Config.StatusChangeOnStartClient=false, secondsDiff={1}", DateTime.Now, secondsDiff);
						ResourceRequestHandler.LastRequestDateTime = DateTime.UtcNow;
						MainWindow.MainWindowSingleton.ToStartPageAsync();
					}
				}
				catch (Exception ex)
				{
					logger.Error(ex);
				}
			};

			interval.Subscribe(
				x => {
					if(!Shutdown.IsShuttingDown())
					{
						var task = new Task(workAction);
						task.Start();
					}
				}, cts.Token );
		}
	}
}
