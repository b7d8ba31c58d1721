/*
 * Shows live trace hints for connection shapes while debugging. Subscribe resolves the shape to an
 * Association, shows its buffered trace at once and hooks the communicator's OnResponse event.
 * OnTraceData formats each matching TraceLinker and queues the text. A thread started in the
 * constructor drains that queue through the UI dispatcher. One lock guards currentConn and
 * updateHint across these threads.
 */
using Drawio;
using IxmeDex.DbAccess;
using IxmeDex.DOM;
using IxmeDex.Models;
using IxmeDex.Translator;

using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Collections.Concurrent;

namespace IxmeDex.Debug
{
   public class DebugerHint : HintDriver
   {
      public bool IsActive { get; private set; }

      private readonly Models.Communicator commDev;
      private readonly DOM.Document document;

      /// <summary>
      /// Guards currentConn and updateHint, which are read and written from the calling thread, the
      /// communicator callback and the UI thread.
      /// </summary>
      protected object locker = new object();
      private DbAccess.Association currentConn;
      private Action<string> updateHint;
      private Thread thGraphDebug;
      /// <summary>
      /// Hands texts from OnTraceData to the worker thread, so the communicator callback never
      /// waits on Dispatcher.Invoke.
      /// </summary>
      private readonly ConcurrentQueue<string> queueHint = new ConcurrentQueue<string>();

      public DebugerHint(Models.Communicator commDev, DOM.Document document)
      {
         this.commDev = commDev ?? throw new ArgumentNullException(nameof(commDev));
         this.document = document ?? throw new ArgumentNullException(nameof(document));

         // Set before the thread starts, because HintDebugProc exits as soon as it reads false.
         IsActive = true;

         thGraphDebug = new Thread(HintDebugProc);
         thGraphDebug.Start(this);
      }

      public override void Close()
      {
         IsActive = false;
         base.Close();
      }

      /// <summary>
      /// Builds the hint text: a header naming both endpoints, the value, an extra line when bit
      /// 0x01 of PrepFlags is set, and then the quality. A quality of 0 prints the good text; any
      /// other quality prints the bad text with the number, followed by one line for each set bit
      /// among 0x01 to 0x08. For example, quality 5 adds the TextMaskOverflow and TextMaskAlgoritm
      /// lines.
      /// </summary>
      protected string FullTraceInfo(IxmeDex.DbAccess.Association conn, TraceLinker traceLinker)
      {
         StringBuilder sb = new StringBuilder();
         sb.AppendLine(String.Format(Culture.Strings.FullTraceFormat, conn.Source.UnitType.Label, conn.Source.ID, conn.SrcOut.Label,
            conn.Destination.UnitType.Label, conn.Destination.ID, conn.DstIn.Label)
         );

         sb.AppendLine(String.Format(Culture.Strings.ValueFormat, Culture.Strings.TextValue, traceLinker.FullStringValue));

         if ((conn.PrepFlags & 0x01) != 0)
            sb.AppendLine(String.Format(Culture.Strings.TextItemFormat, Culture.Strings.TextInversion));

         sb.Append(String.Format(Culture.Strings.ValueFormat, Culture.Strings.TextQuality,
            (traceLinker.Quality == 0x00 ? Culture.Strings.TextGoodQuality :
            (String.Format(Culture.Strings.QualityFormat, Culture.Strings.TextBadQuality, traceLinker.Quality)))
            ));

         if ((traceLinker.Quality & 0x01) != 0)
         {
            sb.AppendLine();
            sb.Append(String.Format(Culture.Strings.TextItemFormat, Culture.Strings.TextMaskOverflow));
         }

         if ((traceLinker.Quality & 0x02) != 0)
         {
            sb.AppendLine();
            sb.Append(String.Format(Culture.Strings.TextItemFormat, Culture.Strings.TextMaskSource));
         }

         if ((traceLinker.Quality & 0x04) != 0)
         {
            sb.AppendLine();
            sb.Append(String.Format(Culture.Strings.TextItemFormat, Culture.Strings.TextMaskAlgoritm));
         }

         if ((traceLinker.Quality & 0x08) != 0)
         {
            sb.AppendLine();
            sb.Append(String.Format(Culture.Strings.TextItemFormat, Culture.Strings.TextMaskValueForce));
         }

         return sb.ToString();
      }

      public override void Subscribe(Shape sh, Action<string> updateHint)
      {
         if (sh.Data is Association || sh.Data is JmpAssociation)
         {
            Association conn = null;
            if (sh.Data is JmpAssociation)
            {
               JmpAssociation jmpSrc = sh.Data as JmpAssociation;

               // A jump connector names an output pin. The association is looked up in the main
               // chain by source tag and output, and anything other than exactly one match clears
               // the hint.
               var list = document.Data.MainChain.Associations.FindAll((a) => a.Source.Equals(jmpSrc.ConnectionPoint.Tag) && a.SrcOut.Equals(jmpSrc.ConnectionPoint.TemplProperty));
               if (list.Count != 1)
                  { updateHint(null); return; }

               conn = list[0];
            }
            else
            {
               conn = sh.Data as Association;
            }

            // Only associations that have a trace buffer get a hint; the buffer is read as a
            // TraceItem that wraps a TraceLinker.
            if ((conn != null) && (conn.TraceBuffer != null))
            {
               updateHint(FullTraceInfo(conn, (conn.TraceBuffer as TraceItem).TraceObject as TraceLinker));

               // The first text is shown at once on the calling thread; later updates arrive
               // through OnTraceData and the worker thread.
               lock (locker)
               {
                  currentConn = conn;
                  this.updateHint = updateHint;
                  commDev.OnResponse += OnTraceData;
               }
            }
            else
               { updateHint(null); return; }
         }
         else
         {
            updateHint(null);
         }
      }

      public override void Unsubscribe()
      {
         lock (locker)
         {
            if (currentConn != null)
            {
               commDev.OnResponse -= OnTraceData;
               currentConn = null;
               updateHint = null;
            }
         }
      }

      private void LockerHintUpdate(string hintText)
      {
         lock (locker)
         {
            updateHint?.Invoke(hintText);
         }
      }

      private void UpdateHintDispatch(string hintText)
      {
         // Dispatcher.Invoke blocks the worker until the UI thread has run the update, so hints
         // are applied one at a time and in queue order.
         Application.Current.Dispatcher.Invoke(() =>
         {
            LockerHintUpdate(hintText);
         });
      }

      private static void HintDebugProc(object objDebugerHint)
      {
         DebugerHint debugerHint = objDebugerHint as DebugerHint;

         // Polls with a 1 ms sleep while the queue is empty. After IsActive turns false, any texts
         // still queued are discarded rather than shown.
         while (debugerHint.IsActive != false)
         {
            if (debugerHint.queueHint.TryDequeue(out string findItem))
            {
               debugerHint.UpdateHintDispatch(findItem);
            }
            else
            {
               Thread.Sleep(1);
            }
         }

         // Rest tail - if needed
         while (debugerHint.queueHint.TryDequeue(out _)) ;
      }

      private void OnTraceData(object sender, ResponseEventArgs e)
      {
         lock (locker)
         {
            // Responses for other connections are skipped by comparing the TraceLinker ID with the
            // ID of the subscribed association. Holding the lock stops Unsubscribe from clearing
            // currentConn in the middle of this check.
            if (e.Data is TraceLinker && currentConn != null)
            {
               if ((e.Data as TraceLinker).ID.Equals(currentConn.ID))
               {
                  queueHint.Enqueue(FullTraceInfo(currentConn, e.Data as TraceLinker));
               }
            }
         }
      }
   }
}
