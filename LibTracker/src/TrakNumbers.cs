/*
 * Looks up many track numbers at once: each gets its own TrackNumber, run asynchronously through a
 * delegate, with a ManualResetEvent it sets when done. The method waits on every event, collects
 * the results with EndInvoke in input order, then disposes the events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Linq;



namespace LibTracker
{
	public class TrakNumbers
	{
		/// <summary>
		/// Relative path, passed to every XMLDataSet as its data file.
		/// </summary>
		private string path = @"XML\services.xml";
		private delegate ResultRequestFromPostService GetRecordsFromPostServicesDelegate();

		public IList<ResultRequestFromPostService> CheckTrackNumbers(IEnumerable<DataInput> aListOfTrackNumbers)
		{
			Debug.WriteLine("Вошли в главный метод");
			IList<ResultRequestFromPostService> listOfRecords = new List<ResultRequestFromPostService>();

			IList<ManualResetEvent> doneEvents = new List<ManualResetEvent>();
			IList<ResultAsync> TaskList = new List<ResultAsync>();
			Debug.WriteLine("Начинаем перебирать трэк номера");
			foreach (var entity in aListOfTrackNumbers)
			{
				// Use local variable.
				ManualResetEvent evnt = new ManualResetEvent(false);
				doneEvents.Add(evnt);
				// The country ID is passed to XMLDataSet as text.
				TrackNumber trackNumber = new TrackNumber(new XMLDataSet(entity.TrackNumber, entity.CountryDestanationID.ToString(), path), evnt);
				GetRecordsFromPostServicesDelegate getDel = trackNumber.GetRecordsFromPostServices;
				Debug.WriteLine("Запускаем на выполнение поток");
				IAsyncResult result = getDel.BeginInvoke(null, null);
				TaskList.Add(new ResultAsync { AsyncRes = result, Delegate = getDel });
			}
			Debug.WriteLine("Ожидаем завершения всех потоков");
			// Each event is waited for in turn, so any number of track numbers, none included, is
			// taken.
			foreach (ManualResetEvent doneEvent in doneEvents)
				doneEvent.WaitOne();
			Debug.WriteLine("Получаем результаты из потоков");
			foreach (ResultAsync done in TaskList)
			{
				// EndInvoke returns each result in input order and rethrows any exception the call
				// raised.
				listOfRecords.Add(done.Delegate.EndInvoke(done.AsyncRes));
			}
			foreach (ManualResetEvent doneEvent in doneEvents)
				doneEvent.Dispose();
			return listOfRecords;
		}

		/// <summary>
		/// Словарь работы и записей
		/// </summary>
		private struct ResultAsync
		{
			/// <summary>
			/// Keeps the async handle with the delegate that started it, since EndInvoke must be
			/// called on that same delegate.
			/// </summary>
			public IAsyncResult AsyncRes;
			public GetRecordsFromPostServicesDelegate Delegate;
		}
	}
}
