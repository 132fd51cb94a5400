using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Collections;
using System.Threading;
using System.Diagnostics;

namespace LibTracker
{
	public class TrackNumber : ITrackNumber
	{
		/// <summary>
		/// Маска для замены трэк-номера в строке запроса
		/// </summary>
		private const string _trackReplace = "[TRACKNO]";

		/// <summary>
		/// Семафор для отлвдки, проверяем выполнение потоков
		/// </summary>

		private ManualResetEvent _doneEvent;
		private int _threadNum = 0;

		/// <summary>
		/// Заполняем DataSource инфомрацией о сервисах
		/// </summary>
		public IPostDataSet DataSource { get; set; }
		/// <summary>
		/// Конструктор, с указанием семафора для отладки потоков
		/// </summary>
		/// <param name="aDataSource">Источник данных</param>
		/// <param name="aDoneEvent">Семафо потоков</param>
		public TrackNumber(IPostDataSet aDataSource, ManualResetEvent aDoneEvent)
		{
			DataSource = aDataSource;
			_doneEvent = aDoneEvent;
		}

		/// <summary>
		/// Получаем список записей из почтовых сервисов
		/// </summary>
		/// <returns>Список записей</returns>
		public ResultRequestFromPostService GetRecordsFromPostServices()
		{
			// Set from the thread that runs this call; the class keeps no other state that ties it
			// to a thread.
			_threadNum = Thread.CurrentThread.GetHashCode();

			Debug.WriteLine(string.Format("Поток {0}: Метод ResultRequestFromPostService: Вход", _threadNum));
			
			IEnumerable<PostServiceInfo> listPostServices = DataSource.GetPostServices();

			IList<PostRecord> listPostRecords = new List<PostRecord>();

			int i = 0;
			foreach (PostServiceInfo postServiceInfo in listPostServices)
			{
				Debug.WriteLine(string.Format("Поток {0}: Метод ResultRequestFromPostService: Вызываем ParseHTML {1}", _threadNum , i++));
				ParseHTML(listPostRecords, postServiceInfo);
			}

			
			Debug.WriteLine(string.Format("Поток {0}: Метод GetRecordsFromPostServices: Завершен", _threadNum));
			// The event is signalled after all services are done and before the result is built,
			// so a waiter can wake before the return value exists; EndInvoke must still be called
			// to collect it.
			_doneEvent.Set();
			var result = new ResultRequestFromPostService();
			result.Records = listPostRecords;
			result.TrackNumber = DataSource.TrackNumber;
			return result;
		}

		/// <summary>
		/// Те же записи в виде XML: номер и по элементу на каждую запись
		/// </summary>
		public XDocument GetXmlRecordsFromPostServices()
		{
			var result = GetRecordsFromPostServices();
			var xTrack = new XElement("TrackNumber", new XAttribute("Number", result.TrackNumber));
			foreach (PostRecord record in result.Records)
			{
				xTrack.Add(new XElement("Record",
					new XElement("Date", record.Date),
					new XElement("PostServiceId", record.PostServiceId),
					new XElement("PostServiceName", record.PostServiceName),
					new XElement("Record", record.Record),
					new XElement("CountryId", record.CountryId),
					new XElement("CountryName", record.CountryName)));
			}
			return new XDocument(xTrack);
		}

		/// <summary>
		/// Парсим HTML код страницы в соответствии с правилами биндинга почтового сервиса
		/// </summary>
		/// <param name="aRecords">Список записей, в котоый помещаются результаты из aHTMLCode</param>
		/// <param name="aPostServiceInfo">Информация о техс ловиях биндинга почтового сервиса</param>
		private void ParseHTML(IList<PostRecord> aRecords, PostServiceInfo aPostServiceInfo)
		{
			Debug.WriteLine(string.Format("Поток {0}: Метод ParseHTML: Вход", _threadNum));

			// Формируем строку
			Debug.WriteLine(string.Format("Поток {0}: Метод ParseHTML: Формируем строку запроса", _threadNum));
			string webRequest = string.Empty;
			// With Postflds the marker is replaced only in the query part and appended after "?"
			// to Url, so the request stays a GET; without it the marker must be inside Url itself.
			if (!string.IsNullOrEmpty(aPostServiceInfo.Postflds))
			{
				webRequest = aPostServiceInfo.Url +
					"?" +
					aPostServiceInfo.Postflds.Replace(_trackReplace, DataSource.TrackNumber);
			}
			else
			{
				webRequest = aPostServiceInfo.Url.Replace(_trackReplace, DataSource.TrackNumber);
			}

			Debug.WriteLine(string.Format("Поток {0}: Метод ParseHTML: Получаем HTML код", _threadNum));
			//отправляем GET-запрос и получаем ответ
			WebRequest req = WebRequest.Create(webRequest);

			string strPostBody;
			try
			{
				// A service that fails with WebException adds no records; the other services in
				// the list still run.
				using (var response = req.GetResponse())
				{
					//это, что пришло
					StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8"));
					strPostBody = sr.ReadToEnd();
				}
			}
			catch (WebException ex)
			{
				Debug.WriteLine(string.Format("Поток {0}: Метод GetPostServices: {1}", Thread.CurrentThread.GetHashCode(), ex.Message));
				Debug.WriteLine(webRequest);
				return;
			}

			// Парсим
			Debug.WriteLine(string.Format("Поток {0}: Метод ParseHTML: Находим совпадения (парсим)", _threadNum));
			// суть парсинга в том, что потом извлечем из поля Current переменной MatchCollection collectionMatches нужное нам значение
			MatchCollection collectionMatches = null;
			// Without an Info pattern, or with a pattern that fails to parse, the service gives no
			// records.
			if (aPostServiceInfo.Info != null)
			{
				try
				{
					collectionMatches = Regex.Matches(strPostBody, aPostServiceInfo.Info, RegexOptions.IgnoreCase);
				}
				catch(Exception ex)
				{
					Debug.WriteLine(string.Format("Поток {0}: Метод GetPostServices: {1}", Thread.CurrentThread.GetHashCode(), ex.Message));
				}
			}

			if (collectionMatches != null)
			{
				foreach (Match matchEach in collectionMatches)
				{

					// Заполняем PostRecord
					PostRecord postRecord = new PostRecord();
					DateTime parsedDate;

					// Парсим дату
					Debug.WriteLine(string.Format("Поток {0}: Метод ParseHTML: Определяем дату", _threadNum));
					if (aPostServiceInfo.DateSe != null &&
						aPostServiceInfo.DateDlm != null)
					{
						// DateSe "1;2;3;" with DateDlm "." joins groups 1, 2 and 3 as "g1.g2.g3".
						// The count of ';' sets how many indexes are read, so each index needs a
						// trailing ';' or the last one is dropped.
						if (aPostServiceInfo.DateSe.IndexOf(';') >= 0)
						{
							// значит есть в дате ":"

							//посчтитаем точки с запятыми
							int count = Regex.Matches(aPostServiceInfo.DateSe, ";").Count;
							int[] numSe = new int[count];
							string date = aPostServiceInfo.DateSe;
							int i = 0;
							int indexSemicolon = 0;
							//1;2;
							do
							{
								// The condition tests the original DateSe, not the remaining text,
								// so it always takes date.IndexOf(';'); a last index with no ';'
								// would make Substring throw.
								indexSemicolon = aPostServiceInfo.DateSe.IndexOf(';') >= 0 ? date.IndexOf(';') : date.Length;   // optional   
								numSe[i] = int.Parse(date.Substring(0, indexSemicolon));
								date = date.Remove(0, indexSemicolon + 1);
								i++;
							} while (i < count && date.Length != 0);

							date = string.Empty;
							for (int j = 0; j < numSe.Length; j++)
							{
								date += matchEach.Groups[numSe[j]].Value;
								date += j != numSe.Length - 1 ?
										aPostServiceInfo.DateDlm :
										string.Empty;
							}

							// DateTime.TryParse uses the current culture, so the joined text must
							// match its date order; text that does not parse leaves the date at
							// DateTime.MinValue.
							DateTime.TryParse(date, out parsedDate);
							postRecord.Date = parsedDate;
						}
						else
						{
							// A one-character DateSe is a group number (0 to 9); a longer one with
							// no ';' is used as a pattern run over the whole match.
							if (aPostServiceInfo.DateSe.Length == 1)
							{
								//выставим соответствующую группу как Current
								int numSe = Convert.ToInt32(aPostServiceInfo.DateSe);
								string date = matchEach.Groups[numSe].Value;
								DateTime.TryParse(date, out parsedDate);
								postRecord.Date = parsedDate;
							}
							else
							{
								//"sss\(d\d-d\d-d\d d\d:d\d d\d\d)ddd"
								MatchCollection collection = Regex.Matches(matchEach.ToString(), aPostServiceInfo.DateSe);
								foreach (Match mm in collection)
								{
									// Only the first hit of the date pattern is used; with none,
									// or with one that does not parse, Date stays DateTime.MinValue.
									DateTime.TryParse(mm.Value, out parsedDate);
									postRecord.Date = parsedDate;
									break;
								}

							}

						}
					}

					// Находим время события
					Debug.WriteLine(string.Format("Поток {0}: Метод ParseHTML: Определяем время события", _threadNum));

					Debug.WriteLine(string.Format("Поток {0}: Метод ParseHTML: Определяем id и наименование PostService", _threadNum));
					// -1 marks a service without an Id.
					postRecord.PostServiceId = aPostServiceInfo.Id.HasValue ? aPostServiceInfo.Id.Value : -1;
					postRecord.PostServiceName = aPostServiceInfo.Name;

					// Тело записи

					Debug.WriteLine(string.Format("Поток {0}: Метод ParseHTML: Определяем тело записи", _threadNum));
					if (aPostServiceInfo.InfoSes != null)
					{
						// Here "> 0" is used, unlike the date branch, so a leading ';' falls to
						// int.Parse of the whole string and throws.
						if (aPostServiceInfo.InfoSes.IndexOf(';') > 0)
						{
							//посчтитаем точки с запятыми
							int count = Regex.Matches(aPostServiceInfo.InfoSes, ";").Count;
							int[] numSe = new int[count];
							string record = aPostServiceInfo.InfoSes;
							int i = 0;
							int indexSemicolon = 0;
							do
							{
								indexSemicolon = aPostServiceInfo.InfoSes.IndexOf(';') >= 0 ? record.IndexOf(';') : record.Length;   // optional   
								numSe[i] = int.Parse(record.Substring(0, indexSemicolon));
								record = record.Remove(0, indexSemicolon + 1);
								i++;
							} while (i < count && record.Length != 0);

							record = string.Empty;
							for (int j = 0; j < numSe.Length; j++)
							{
								// Each group value is followed by a space, so the record text
								// always ends with a trailing space.
								record = record + matchEach.Groups[numSe[j]].Value + " ";
							}
							postRecord.Record = record;
						}
						else
						{
							postRecord.Record = matchEach.Groups[int.Parse(aPostServiceInfo.InfoSes)].Value;
						}
					}

					//нашли, добавляем в коллекцию результатов методов из разных источников
					Debug.WriteLine(string.Format("Поток {0}: Метод ParseHTML: Добавляем запись в aRecords", _threadNum));
					// Every match adds a record even if its date or text was not found.
					aRecords.Add(postRecord);
					Debug.WriteLine(string.Format("Поток {0}: Метод ParseHTML: Завершен", _threadNum));

				}

			}

		}
	}
}
