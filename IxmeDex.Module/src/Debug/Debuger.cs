using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Drawio;
using IxmeDex.DbAccess;
using IxmeDex.DOM;
using IxmeDex.Models;
using IxmeDex.Translator;

namespace IxmeDex.Debug
{
    /// <summary>
    /// Pause is listed separately from the stepping modes.
    /// </summary>
    public enum DebugerMode
    {
        Stop,
        Realtime,
        StepByTag,
        StepByTime,
        Pause
    }

    public enum DebugerType
    {
        Simulator,
        Device
    }

    /// <summary>
    /// Отладчик документа: включает трассировку программы в устройстве или в локальном ядре
    /// (симуляторе) через коммуникатор и выводит значения и качество связей на схему.
    /// </summary>
    public class Debuger : DrawingDebuger
    {
        /// <summary>
        /// Имя программы локального ядра; файл ищется рядом с программой, с расширением
        /// Module.CORE_FILE_EXTENSION
        /// </summary>
        private const string CORE_FILE_NAME = "DeviceSimulator";
        private const string CORE_ADDRESS = "127.0.0.1";

        /// <summary>
        /// Вид связей с плохим качеством значения (любой бит маски качества)
        /// </summary>
        private static readonly DebugProps BadQuality = new DebugProps()
        {
            Stroke = Brushes.DarkOrange,
            Fill = Brushes.DarkOrange,
            TvBackground = Brushes.DarkOrange,
            TvForeground = Brushes.Black
        };

        private readonly Communicator commDevice;
        private readonly Document document;
        private Process localCore;
        /// <summary>
        /// The local core traces only once it holds the applied project; until then the mode is
        /// kept here and sent by OnCoreProjectApply.
        /// </summary>
        private bool coreReady;
        private bool coreLoaded;
        private uint traceInterval;
        /// <summary>
        /// Shapes drawn active in the current step; the next step draws them inactive again.
        /// Touched on the UI thread only.
        /// </summary>
        private readonly List<Shape> activeShapes = new List<Shape>();

        /// <summary>
        /// Тип отладчика: устройство или локальное ядро
        /// </summary>
        public DebugerType Type { get; }

        /// <summary>
        /// Текущий режим отладки
        /// </summary>
        public DebugerMode Mode { get; private set; } = DebugerMode.Stop;

        /// <summary>
        /// Следовать за исполняемым тегом при пошаговой отладке по тегам
        /// </summary>
        public bool FollowShape { get; set; }

        /// <summary>
        /// Отладка запущена (Start или VirtualStart) и не остановлена
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Трассировка остановлена на теге
        /// </summary>
        public event EventHandler OnPaused;

        public Debuger(Editor editor, Communicator commDevice, Document document, Page activePage, DebugerType type)
            : base(editor, document, activePage)
        {
            this.commDevice = commDevice ?? throw new ArgumentNullException(nameof(commDevice));
            this.document = document;
            Type = type;
            commDevice.OnResponse += OnTraceData;
        }

        /// <summary>
        /// The unit and link panels follow the debugger's selection, since the editor's selection
        /// is cleared while debugging.
        /// </summary>
        public override Shape SelectedShape
        {
            get => base.SelectedShape;
            set
            {
                base.SelectedShape = value;
                commDevice.SelectSimpleShape(value);
            }
        }

        /// <summary>
        /// Настраивает отрисовку отладки: фигура, вышедшая из фокуса, получает цвет неактивной
        /// фигуры, а не сохраняет текущий (иначе она осталась бы выделенной)
        /// </summary>
        public static void SetDebugRenderProperties()
        {
            DebugRender.UseOriginal = false;
        }

        /// <summary>
        /// Запускает отладку или меняет её режим
        /// </summary>
        /// <param name="mode">Режим отладки</param>
        /// <param name="timeStep">Шаг по времени, мс</param>
        /// <returns>Возвращает false, если трассировку начать нельзя</returns>
        public bool Start(DebugerMode mode, uint timeStep)
        {
            if (Type == DebugerType.Simulator)
            {
                if (localCore == null && !StartLocalCore())
                {
                    return false;
                }
            }
            else if (commDevice.CommState != StateCommExsys.Connected)
            {
                return false;
            }
            Deactivate();
            Mode = mode;
            traceInterval = timeStep;
            IsActive = true;
            if (Type == DebugerType.Device || coreReady)
            {
                commDevice.SetTraceMode(TraceMode(mode), timeStep);
            }
            commDevice.ChangeDebugerState(true);
            return true;
        }

        /// <summary>
        /// Останавливает трассировку
        /// </summary>
        public override void Stop()
        {
            commDevice.SetTraceMode(TraceModeType.Off);
            Mode = DebugerMode.Stop;
            IsActive = false;
            commDevice.ChangeDebugerState(false);
        }

        /// <summary>
        /// Переводит документ макрошаблона в режим отладки вслед за главным документом
        /// </summary>
        public void VirtualStart()
        {
            IsActive = true;
            commDevice.ChangeDebugerState(true);
        }

        /// <summary>
        /// Выводит документ макрошаблона из режима отладки
        /// </summary>
        public void VirtualStop()
        {
            IsActive = false;
            commDevice.ChangeDebugerState(false);
        }

        /// <summary>
        /// Закрывает отладчик: отладочные значения снимаются со схемы и со связей
        /// </summary>
        public override void Close()
        {
            commDevice.OnResponse -= OnTraceData;
            // Trace blocks still queued on the dispatcher are dropped by the IsActive checks.
            IsActive = false;
            activeShapes.Clear();
            document.Chain.Associations.ForEach(a => a.TraceBuffer = null);
            base.Close();
        }

        /// <summary>
        /// Следующий шаг пошаговой отладки
        /// </summary>
        public override void Step()
        {
            commDevice.SetNextStepTraceAsync();
        }

        /// <summary>
        /// Выполняет программу до указанного тега (отладка по тегам)
        /// </summary>
        /// <param name="tagID">Идентификатор тега</param>
        public void PassTo(ushort tagID)
        {
            commDevice.SetTracePassToAsync(tagID);
        }

        /// <summary>
        /// Останавливает трассировку в реальном времени на указанном теге
        /// </summary>
        /// <param name="tagID">Идентификатор тега</param>
        public async void Paused(ushort tagID)
        {
            // The device answers with the tag it stopped at; 0 means the request failed.
            ushort pausedID = await commDevice.SetTracePausedAsync(tagID);
            if (pausedID == 0 || !IsActive)
            {
                return;
            }
            Mode = DebugerMode.Pause;
            ShowTag(pausedID);
            OnPaused?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Тип макрошаблона выбранного тега (см. Editor.MacroTagSelected)
        /// </summary>
        /// <returns>Возвращает тип макрошаблона или null</returns>
        public TemplMacroTagType MacroTagSelected()
        {
            if (SelectedShape?.Data is GenericTag tag && tag.UnitType.Num == TemplTagType.MACRO_TAG)
            {
                return tag.UnitType as TemplMacroTagType;
            }
            return null;
        }

        /// <summary>
        /// Values already traced are shown on the page opened at once, without waiting for the
        /// next step.
        /// </summary>
        public override void ActivePageChanged(Page page)
        {
            base.ActivePageChanged(page);
            activeShapes.Clear();
            if (IsActive)
            {
                document.Chain.Associations.ForEach(a => ShowAssociation(a, false));
            }
        }

        /// <summary>
        /// Запускает локальное ядро на свободном порту и подключает к нему коммуникатор
        /// </summary>
        /// <returns>Возвращает false, если ядро не запущено</returns>
        private bool StartLocalCore()
        {
            int port = Communicator.FreeTcpPort();
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CORE_FILE_NAME + Module.CORE_FILE_EXTENSION))
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                // The core answers as the project's device type and version: [port] [deviceType] [major.minor].
                info.ArgumentList.Add(port.ToString());
                info.ArgumentList.Add(document.Data.DeviceInfo.DeviceType);
                info.ArgumentList.Add(string.Format("{0}.{1}", document.Data.DeviceInfo.Version >> 16, document.Data.DeviceInfo.Version & 0xffff));
                localCore = Process.Start(info);
            }
            catch (Exception ex)
            {
                commDevice.LogService?.Error(this, ex.Message, null);
                return false;
            }
            commDevice.OnDeviceHeartbeat += OnCoreHeartbeat;
            commDevice.OnProjectApply += OnCoreProjectApply;
            // Communicator.Start takes only the Device type: to the communicator the local core is
            // a device on the loopback address. It connects in the background and retries until
            // the core listens.
            if (commDevice.Start(TypeCommExsys.Device, CORE_ADDRESS, port.ToString()))
            {
                return true;
            }
            StopLocalCore();
            return false;
        }

        /// <summary>
        /// Останавливает локальное ядро
        /// </summary>
        public void StopLocalCore()
        {
            Process core = localCore;
            localCore = null;
            coreReady = false;
            coreLoaded = false;
            if (core == null)
            {
                return;
            }
            commDevice.OnDeviceHeartbeat -= OnCoreHeartbeat;
            commDevice.OnProjectApply -= OnCoreProjectApply;
            // Communicator.Stop raises the connection events that Module answers with
            // StopDebuging, and this runs inside Module.StopDebuging; so the link is closed once
            // that call is over. The core is ended after the link, so its closing socket does not
            // raise a disconnect from the session thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                commDevice.Stop();
                core.Kill();
                core.Dispose();
            }));
        }

        /// <summary>
        /// The project is loaded into the core once, after the first heartbeat: the heartbeat
        /// requests that follow a connect are over by then, so the load does not run alongside
        /// them (requests of two threads at once take each other's replies).
        /// </summary>
        private void OnCoreHeartbeat(object sender, EventArgs e)
        {
            if (coreLoaded)
            {
                return;
            }
            coreLoaded = true;
            try
            {
                commDevice.UploadProject(document);
                commDevice.ApplyDeviceProject();
            }
            catch (Exception ex)
            {
                commDevice.LogService?.Error(this, ex.Message, null);
            }
        }

        /// <summary>
        /// The core holds the project: the trace mode chosen so far is sent. Runs on the UI thread,
        /// where Start also reads coreReady.
        /// </summary>
        private void OnCoreProjectApply(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (localCore == null)
                {
                    return;
                }
                coreReady = true;
                if (IsActive)
                {
                    commDevice.SetTraceMode(TraceMode(Mode), traceInterval);
                }
            }));
        }

        private static TraceModeType TraceMode(DebugerMode mode) => mode switch
        {
            DebugerMode.Realtime => TraceModeType.Realtime,
            DebugerMode.StepByTag => TraceModeType.StepByTag,
            DebugerMode.StepByTime => TraceModeType.StepByTime,
            _ => TraceModeType.Off
        };

        /// <summary>
        /// Trace blocks come on the session thread. A link's value is kept in its TraceBuffer (the
        /// hint reads it there) and drawn on the UI thread; in step by tag mode the tag reached
        /// comes first and the links it drives follow.
        /// </summary>
        private void OnTraceData(object sender, ResponseEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            if (e.Data is TraceLinker linker)
            {
                Association conn = document.Chain.Associations.Find(a => a.ID == linker.ID);
                if (conn == null)
                {
                    return;
                }
                conn.TraceBuffer = new TraceItem() { TraceObject = linker };
                Application.Current.Dispatcher.BeginInvoke(new Action(() => ShowAssociation(conn, Mode == DebugerMode.StepByTag)));
            }
            else if (e.Data is TraceTagResponse tagResponse)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => ShowTag(tagResponse.TagID)));
            }
        }

        /// <summary>
        /// Draws the traced value on the connectors of the link on the active page, and on jump
        /// connectors leaving the same output. Any quality bit set draws the link as bad quality.
        /// </summary>
        private void ShowAssociation(Association conn, bool active)
        {
            if (!IsActive || !(conn.TraceBuffer is TraceItem item) || !(item.TraceObject is TraceLinker linker))
            {
                return;
            }
            foreach (Shape shape in ActivePage.Shapes.FindAll(s => s.Data == conn ||
                (s.Data is JmpAssociation jmp && conn.Source.Equals(jmp.ConnectionPoint.Tag) && conn.SrcOut.Equals(jmp.ConnectionPoint.TemplProperty))))
            {
                UpdateShape(shape, linker.StringValue, active, linker.IsGood ? null : BadQuality);
                if (active)
                {
                    activeShapes.Add(shape);
                }
            }
        }

        /// <summary>
        /// Draws the tag reached as active; with FollowShape it is selected, which opens its page.
        /// </summary>
        private void ShowTag(ushort tagID)
        {
            if (!IsActive)
            {
                return;
            }
            Deactivate();
            Shape shape = Drawing.Pages.SelectMany(p => p.Shapes).FirstOrDefault(s => s.Data is GenericTag tag && tag.ID == tagID);
            if (shape == null)
            {
                return;
            }
            if (FollowShape)
            {
                SelectedShape = shape;
            }
            if (ActivePage.Shapes.Contains(shape))
            {
                UpdateShape(shape, true);
                activeShapes.Add(shape);
            }
        }

        /// <summary>
        /// Shapes of the last step are drawn inactive, keeping their value; shapes on a page that
        /// was left have lost their debug info and are skipped.
        /// </summary>
        private void Deactivate()
        {
            foreach (Shape shape in activeShapes)
            {
                if (shape.DebugInfo != null)
                {
                    UpdateShape(shape, shape.DebugInfo.Value, false, shape.DebugInfo.Custom);
                }
            }
            activeShapes.Clear();
        }
    }
}
