/*
 * Runs a busy indicator made of twelve LoadingItem parts whose opacities a background loop changes
 * every 100 ms. StartAnimation runs Worker_RunAnimation on a BackgroundWorker, which sends each
 * opacity to the UI thread through the Dispatcher. StopAnimation sets the shared _WantToStop flag,
 * which the loop checks before each frame. The items first light up one after another, and then
 * the brightest item moves along the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using System.ComponentModel;

namespace Rebecca.Animations
{
	public partial class LoadingAni1c14 : UserControl
	{
        public LoadingAni1c14()
		{
            InitializeComponent();

            // The list order, item 0 to item 11, is the order in which the animation steps through
            // the items.
            _loadingItemList.Add(_loadingItem1);
            _loadingItemList.Add(_loadingItem2);
            _loadingItemList.Add(_loadingItem3);
            _loadingItemList.Add(_loadingItem4);
            _loadingItemList.Add(_loadingItem5);
            _loadingItemList.Add(_loadingItem6);
            _loadingItemList.Add(_loadingItem7);
            _loadingItemList.Add(_loadingItem8);
            _loadingItemList.Add(_loadingItem9);
            _loadingItemList.Add(_loadingItem10);
            _loadingItemList.Add(_loadingItem11);
            _loadingItemList.Add(_loadingItem12);

            for(int i=0; i< _loadingItemList.Count; i++)
            {
               // Items stay invisible until the worker's first frame.
               _loadingItemList[i].Opacity = 0.0;
            }
            
		}


        private bool _IsRunning = false;
        /// <summary>
        /// Set on the calling thread and read by the worker between frames.
        /// </summary>
        private bool _WantToStop = false;
        private List<LoadingItem> _loadingItemList = new List<LoadingItem>();

        private Mutex _mutex = new Mutex();

        public void Worker_RunAnimation(object sender, DoWorkEventArgs e)
        {
            // Clears any earlier stop request, so a stop only counts once this run has begun.
            _WantToStop = false;
            _IsRunning = true;

            int colorIndex = 0;
            // With 12 items the step is 1/12, so the last item a frame sets reaches 12/12 = 1.0.
            double opacityStep = 1.0 / _loadingItemList.Count;
 
            try
            {
                // Color from dark to light
                while (!_WantToStop && colorIndex < _loadingItemList.Count)
                {
                    double opacity = 0.0f;
                    for (int i = 0; i < 1; i++)
                    {
                        double tmpOpacity = opacity;

                        // Frame k sets items 0..k to 1/12..(k+1)/12; for example, k = 2 gives
                        // 1/12, 2/12 and 3/12.
                        for (int j = 0; j <= colorIndex; j++)
                        {
                            tmpOpacity += opacityStep;
                            // Invoke waits until the UI thread has applied the value, which is
                            // passed as the handler's sender.
                            this.Dispatcher.Invoke(new EventHandler(_loadingItemList[j].UpdateOpacity), new object[] { tmpOpacity, null });
                        }
                        opacity += opacityStep;
                        // This is the frame length, so a stop request is seen within about this
                        // time.
                        System.Threading.Thread.Sleep(100);
                    }
                    colorIndex++;
                }

                // Color from light to dark
                while (!_WantToStop)
                {
                    // Coming from the first loop, 12 wraps to 0, so the brightest item moves from
                    // item 11 to item 0.
                    colorIndex %= _loadingItemList.Count;

                    double opacity = 0.0f;
                    for (int i = 0; i < 1; i++)
                    {
                        double tmpOpacity = opacity;

                        for (int j = 0; j < _loadingItemList.Count; j++)
                        {
                            // Item colorIndex+1 gets 1/12 and item colorIndex (j = 11) gets 1.0;
                            // for example, colorIndex 3 sets item 4 dimmest and item 3 full, so
                            // the peak advances one item per frame.
                            int Index = (colorIndex + j + 1) % _loadingItemList.Count;
                            tmpOpacity += opacityStep;
                            this.Dispatcher.Invoke(new EventHandler(_loadingItemList[Index].UpdateOpacity), new object[] { tmpOpacity, null });
                        }
                        opacity += opacityStep;
                        System.Threading.Thread.Sleep(100);
                    }
                    colorIndex++;
                }
            }
            catch(Exception ex)
            {
                // Any exception ends the loop; it is logged and not rethrown.
                String methodName = string.Format("LoadingAni.Worker_RunAnimation");
                LogManager.LogException(methodName, ex);
            }
		}

        /// <summary>
        /// Starts Worker_RunAnimation on a BackgroundWorker; StopAnimation ends its loop.
        /// </summary>
        public void StartAnimation()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(Worker_RunAnimation);
            worker.RunWorkerAsync();
        }

        public void StopAnimation()
        {
            try
            {
                // The worker ends after its current frame, and the items keep their last
                // opacities.
                _WantToStop = true;
                if (_IsRunning == false)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                String methodName = string.Format("LoadingAni.StopAnimation");
                LogManager.LogException(methodName, ex);
            }
        }
    }
}
