/*
 * Application service that pumps XNA's FrameworkDispatcher from this app. Update runs once at
 * construction, then on each timer tick between StartService and StopService.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Xna.Framework;

namespace RennoTro
{
    public class XNAFrameworkDispatcherService : IApplicationService
    {
        private DispatcherTimer frameworkDispatcherTimer;

        public XNAFrameworkDispatcherService()
        {

            frameworkDispatcherTimer = new DispatcherTimer();
            // 333333 ticks of 100 ns is about 33.3 ms, roughly 30 updates per second.
            frameworkDispatcherTimer.Interval = TimeSpan.FromTicks(333333);
            frameworkDispatcherTimer.Tick += new EventHandler(frameworkDispatcherTimer_Tick);
            FrameworkDispatcher.Update();

        }

        private void frameworkDispatcherTimer_Tick(object sender, EventArgs e)
        {

            FrameworkDispatcher.Update();

        }

        void IApplicationService.StartService(ApplicationServiceContext context)
        {
            frameworkDispatcherTimer.Start();
        }

        void IApplicationService.StopService()
        {
            frameworkDispatcherTimer.Stop();
        }
    }
}
