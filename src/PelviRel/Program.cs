/*
 * Hosts the program as a Windows service. OnStart starts the log server and then runs the rest of
 * startup on a separate thread, so OnStart does not wait for it. That thread loads settings and
 * retries the database connection every second until it succeeds. It then loads employees,
 * cameras, cards, scanners and scanner items in that order, and finally starts the scanners and
 * the Door server. OnStop aborts the startup thread if it is still running, then stops the
 * scanners, Door and the log server.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace PelviRel
{
    public class Service : ServiceBase
    {
        private Thread mThreadInit = null;
        private System.ComponentModel.IContainer components = null;
        public Service()
        {
            InitializeComponent();
        }
        protected override void OnStart(string[] args)
        {
            LogServer.Start();
            // Pauses for one second after starting the log server before startup continues.
            Thread.Sleep(1000);
            
            mThreadInit = new Thread(Start);
            mThreadInit.Start();
        }
        private void Start()
        {
            Settings.Load();

            // Blocks until SqlBase.Init succeeds; nothing else is loaded before that.
            while (!SqlBase.Init())
            {
                Thread.Sleep(1000);
            }

            SqlBase.InitEvent();
            SqlBase.InitPhoto();

            Log.Info("Base connected successfully!");

            // Employees are loaded before cards because Card.Select resolves each card's employee
            // through Employee.Get.
            Employee.Select();
            Log.Info("Employees loaded: " + Employee.mList.Count);

            Camera.Select();
            Log.Info("Cameras loaded: " + Camera.mList.Count);

            Card.Select();
            Log.Info("Cards loaded: " + Card.mList.Count);

            Scanner.Select();
            Log.Info("Scanners loaded: " + Scanner.mList.Count);

            ScannerItem.Select();

            Scanner.Start();
            Door.Start();
        }
        protected override void OnStop()
        {
            // Interrupts startup if the service is stopped before loading has finished.
            if (mThreadInit != null && mThreadInit.IsAlive)
                mThreadInit.Abort();

            Scanner.Stop();
            Door.Stop();

            LogServer.Stop();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            // 
            // Service1
            // 
            this.ServiceName = "Service1";
        }

        #endregion
    }

    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new Service() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
