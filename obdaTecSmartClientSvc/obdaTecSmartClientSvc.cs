using System;
using System.Diagnostics;
using System.ServiceProcess;
using dalvoNor;
using Microsoft.VisualBasic;
namespace obdaTecSmartClientSvc
{
	public class obdaTecSmartClientSvc : ServiceBase
	{
		internal System.Timers.Timer Timer1;
		protected long FStopTime;
		// required by designer
		private System.ComponentModel.Container components = null;
		protected bool FIsRunning = false;

		protected bool FErrorOnLastRun = false;

		public obdaTecSmartClientSvc()
		{
			FStopTime = System.DateTime.Now.Ticks;
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{

				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		// The main entry point for the process
		[MTAThread()]
		public static void Main()
		{
			ServiceBase[] ServicesToRun;

			ServicesToRun = new ServiceBase[] { new obdaTecSmartClientSvc()};

			ServiceBase.Run(ServicesToRun);
		}

#region " Designermedtaget kode "
		//Bemærk: det følgende er påkrævet af Komponentdesigner
		//Det kan ændres ved hjælp af Komponentdesigner.  
		//Lav ikke ændringer ved hjælp af editoren med koden
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			this.Timer1 = new System.Timers.Timer();
			this.Timer1.Elapsed += new System.Timers.ElapsedEventHandler(Timer1_Elapsed);
			((System.ComponentModel.ISupportInitialize)this.Timer1).BeginInit();
			this.Timer1.AutoReset = false;
			this.Timer1.Interval = 5000;
			//
			// obdaTecSmartClientSvc
			//
			this.ServiceName = "obdaTecSmartClientSvc";
			this.CanPauseAndContinue = true;
			((System.ComponentModel.ISupportInitialize)this.Timer1).EndInit();
		}

#endregion
		protected double GetTimerIntervalInMilliSeconds(LPSmartClientConfig aConfig)
		{
			double TimerInterval = aConfig.GlobalConfig.IntervalInSeconds;
			// The configured interval has a floor of 10 seconds: 3 gives 10000 ms, 60 gives 60000
			// ms.
			if (TimerInterval < 10)
				TimerInterval = 10;
			return TimerInterval * 1000;
		}

		//Indstil Stoptime til 0 og start timeren
		public void StartTimer()
		{
			FStopTime = 0;
			this.Timer1.Enabled = true;
		}

		//Indstil STopTime til nuværende tid og sluk timeren
		public void StopTimer()
		{
			FStopTime = DateTime.Now.Ticks;
			this.Timer1.Enabled = false;
		}

		//
		// Start this service.
		//
		protected override void OnStart(string[] args)
		{
			try
			{
				LPSmartClientConfig oLPSmartClientConfig = new LPSmartClientConfig(".");
				//Get TimerInterval from config
                Timer1.Interval = GetTimerIntervalInMilliSeconds(oLPSmartClientConfig);
                //Start timer
                this.StartTimer();
			}
			catch (Exception ex)
			{
				// Rethrowing makes the service fail to start.
				throw new Exception("Der opstod en fejl under opstarten af servicen. " + ex.Message);
			}
        }

        //
        // Stop this service.
        //
        protected override void OnStop()
		{
			//Først skal vi have FStopTime til at dlyve nu, så eventuelle aktive threads straks existere
            this.StopTimer();

            // OnStop returns once the running exchange clears FIsRunning, or after about 30
            // seconds, whichever comes first.
            DateTime LoopStart = DateTime.Now;
            //Vent mensFIsRunning==True , eller ca. 30 sekunder
			while (FIsRunning && DateAndTime.DateDiff(DateInterval.Second, LoopStart, DateTime.Now) <= 30)
			{
			}
		}

		//
		// Pause this service.
		//
		protected override void OnPause()
		{
			StopTimer();
		}

		//
		// Resume a paused service.
		//
		protected override void OnContinue()
		{
			this.StartTimer();
		}

		private void Timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			//*****************************************************
			//We must not start when we are in the time when we are stopping
			if (FStopTime != 0)
			{
				// Events signalled after StopTimer recorded FStopTime are dropped, so a stopped or
				// paused service starts no new run.
				if (e.SignalTime.Ticks > FStopTime)
				{
					return;
				}
			}
			//*****************************************************
			//Stop current timer to prevent conflicts
			StopTimer();
			// OnStop and OnPause record a later stop time while this run is going
			long RunStopTime = FStopTime;

			//Skip update between 01.00 and 04.59
			if (1 <= DateTime.Now.Hour && DateTime.Now.Hour < 5)
			{
				// AutoReset is false, so every early return must restart the timer or no further
				// run would ever fire.
				StartTimer();
				return;
			}

			LPSmartClient oLPSmartClient = null;

			//Skip update if update is already running
			if (LPSmartClientWebservice.UpdateInProgress())
			{
				StartTimer();
				return;
			}

			//*****************************************************
			FIsRunning = true;
			try
			{
                oLPSmartClient = new LPSmartClient();
				oLPSmartClient.Start();
				// The success entry is logged only on the first good run after a failed one.
				if (FErrorOnLastRun)
				{
					oLPSmartClient.Config.Log(null, dalvoNor.Constants.LogModtager.Lokal, "Dataudveksling udført uden fejl", EventLogEntryType.Information, "", dalvoNor.Constants.WebudvekslingRetning.Ingen, "");
				}
				FErrorOnLastRun = false;
			}
			catch (Exception)
			{
				// The failure is only recorded, and the timer is still restarted in finally.
				FErrorOnLastRun = true;
            }
            finally
            {
                //Update TimerInterval if it has changed
                if (oLPSmartClient != null)
                {
                    // The interval is re-read from the client's config after each run and applies
                    // from the next StartTimer.
                    if (Timer1.Interval != GetTimerIntervalInMilliSeconds(oLPSmartClient.Config))
                    {
                        Timer1.Interval = GetTimerIntervalInMilliSeconds(oLPSmartClient.Config);
                    }
                }
                // This must be cleared before the restart so OnStop's wait can end.
                FIsRunning = false;
				//Start current timer, unless the service was stopped or paused during the run
				if (FStopTime == RunStopTime)
					this.StartTimer();
			}
		}

	}
}
