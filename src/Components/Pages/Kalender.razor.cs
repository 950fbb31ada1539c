/*
 * Renders a month calendar page showing, for the selected day, notes from a web API, notes from
 * the local database and short text notes, and lets the user add or delete short notes. On start
 * it builds a 42-cell day grid, loads all three lists through FetchNotes, selects today,
 * subscribes to connectivity changes and registers a JavaScript resize callback. FetchNotes turns
 * each note's date string into a DateTime and derives a brightness from its hex colour, which the
 * card renderer uses to pick black or white text. BuildRenderTree filters every list by
 * SelectedDate; SelectDate refreshes the "no notes" flags, and the month buttons rebuild
 * CalendarDays. Dispose removes the event subscription and releases the JavaScript reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using CyvaTra.Models;
using CyvaTra.Services;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace CyvaTra.Components.Pages
{
	/// <summary>
	/// The route attribute makes the component reachable at /kalender; its markup is produced in
	/// BuildRenderTree below.
	/// </summary>
	[Route("/kalender")]
	public class Kalender : ComponentBase, IDisposable
	{
		// Variablen ############################

		private DateTime? SelectedDate { get; set; }
		/// <summary>
		/// Null until the first FetchNotes finishes. After a failed request or an exception it
		/// holds one placeholder note whose Note text carries the reason.
		/// </summary>
		private List<NoteClass>? notes;
		/// <summary>
		/// Loaded from the local database on every FetchNotes, whether or not the API call
		/// succeeded.
		/// </summary>
		private List<Note> localNotes;
		private List<ShortNote> shortNotes;

		/// <summary>
		/// Both flags are recomputed only by SelectDate, so they describe the day that was last
		/// clicked.
		/// </summary>
		private bool noOnlineNotes;
		private bool noLocalNotes;
		private bool showShortNoteInputField = false;
		/// <summary>
		/// ShortTitleLength mirrors ShortTitle.Length. It drives the counter text and the red or
		/// green input border.
		/// </summary>
		private int ShortTitleLength = 0;
		private string ShortTitle = "";

		private bool isMobile;
		private int windowWidth;

		private bool loading;
		private bool isConnected;
		/// <summary>
		/// User id read from Preferences under the key "id", with 0 when none is stored, and sent
		/// as the request body of getAllNotes.
		/// </summary>
		private int id;
		/// <summary>
		/// Kept in a field so Dispose can release the reference that JavaScript holds.
		/// </summary>
		private DotNetObjectReference<Kalender> _dotNetRef;

		[Inject] private IJSRuntime JSRuntime { get; set; }
		[Inject] private NavigationManager Navigation { get; set; }
		[Inject] private DatabaseService Database { get; set; }
		[Inject] private IConnectivity Connectivity { get; set; }
		[Inject] private HttpClient Http { get; set; }

		/// <summary>
		/// Only its Year and Month are used to build the grid and to mark other-month cells. It
		/// starts at today, which also becomes the first SelectedDate.
		/// </summary>
		private DateTime CurrentDate { get; set; } = DateTime.Today;
		/// <summary>
		/// Holds 42 dates (six rows of seven) after each GenerateCalendarDays call.
		/// </summary>
		private List<DateTime> CalendarDays { get; set; } = new();

		/// <summary>
		/// Uses the current culture's month name, so under a German culture March 2024 renders as
		/// "März 2024".
		/// </summary>
		public string CurrentMonthYear =>
			CurrentDate.ToString("MMMM yyyy");

		/// <summary>
		/// Each hard-coded sequence number must stay tied to its source position, because the
		/// renderer compares frames by these numbers when it diffs one render against the next.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "flex justify-start");
			builder.AddAttribute(2, "style", "width: 95%;");
			builder.AddMarkupContent(3, "<div class=\"absolute top-16 right-0 m-6\"><a class=\"btn2\" href=\"/create\"><span class=\"rotating-icon\">+</span></a></div>\r\n\r\n    ");

			// Neu laden
			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "absolute top-16 right-16 m-6");
			builder.OpenElement(6, "span");
			builder.AddAttribute(7, "class", "btn2");
			builder.AddAttribute(8, "style", "padding-left: 0.36em; padding-right: 0.31em;");
			// FetchNotes reloads all three lists. The EventCallback re-renders once the returned
			// task completes, so the new data shows without a StateHasChanged call.
			builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FetchNotes));
			builder.AddMarkupContent(10, "<span class=\" reload rotating-icon\"></span>");
			builder.CloseElement();
			builder.CloseElement();

			// Kurznotiz-Schaltfläche
			builder.OpenElement(11, "div");
			builder.AddAttribute(12, "class", "absolute top-16 right-48 m-6");
			builder.OpenElement(13, "span");
			builder.AddAttribute(14, "class", "btn1 font-bold pb-0");
			builder.AddAttribute(15, "style", "padding: 0; padding-left: 1.2em; padding-right: 1.2em;");
			// Only sets the flag. The EventCallback's automatic re-render makes the overlay below
			// appear.
			builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showShortNoteInputField = true; }));
			builder.AddMarkupContent(17, isMobile
				? "<p class=\"underlineEffect\">+ Kurznotizen</p>"
				: "<p class=\"underlineEffect\">Kurznotiz für den heutigen Tag erstellen!</p>");
			builder.CloseElement();
			builder.CloseElement();

			// Eingabefeld für Kurznotizen
			if (showShortNoteInputField)
			{
				builder.OpenElement(25, "div");
				builder.AddAttribute(26, "class", "fixed top-0 w-full h-full z-10 m-0 p-0 flex flex-col justify-center items-center bg-Text-Dunkel");
				builder.AddAttribute(27, "style", "opacity: 0.95;");
				builder.OpenElement(28, "span");
				builder.AddAttribute(29, "class", "text-white absolute top-16 right-16 text-6xl border border-4 rounded-full p-0 m-0 h-12 flex items-center cursor-pointer select-none");
				builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showShortNoteInputField = false; }));
				builder.AddMarkupContent(31, "<p class=\"p-0 m-0\">&#10799;</p>");
				builder.CloseElement();
				builder.AddMarkupContent(32, "\r\n            ");
				builder.AddMarkupContent(33, "<h2 class=\"text-white\">Kurznotiz:</h2>\r\n            ");
				builder.OpenElement(34, "form");
				builder.AddAttribute(35, "class", "w-full flex flex-col items-center");
				// Enter in the field submits the form; the handler adds the note without a reload.
				builder.AddAttribute(35, "onsubmit", EventCallback.Factory.Create(this, AddShortNote));
				builder.OpenElement(36, "div");
				builder.AddAttribute(37, "class", "flex w-full justify-center items-center p-0");
				builder.AddAttribute(38, "style", "margin-left: 10%;");
				builder.OpenElement(39, "input");
				builder.AddAttribute(40, "type", "text");
				builder.AddAttribute(41, "class", "px-2 h-8 rounded-md border border-4");
				// Green border once at least one character is typed, red while the field is empty.
				builder.AddAttribute(42, "style", (ShortTitleLength > 0 ? "border-color: rgb(34 197 94)" : "border-color: rgb(239 68 68)") + "; width: 50%;");
				builder.AddAttribute(43, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputShortNote));
				builder.AddAttribute(44, "maxlength", "100");
				builder.AddAttribute(45, "autofocus", "true");
				// Together with the onchange binder and SetUpdatesAttributeName, this forms a
				// two-way binding of the input's value to ShortTitle. The oninput handler keeps
				// the counter live while typing.
				builder.AddAttribute(46, "value", BindConverter.FormatValue(ShortTitle));
				builder.AddAttribute(47, "onchange", EventCallback.Factory.CreateBinder(this, value => ShortTitle = value, ShortTitle));
				builder.SetUpdatesAttributeName("value");
				builder.CloseElement();
				builder.AddMarkupContent(48, "\r\n                    ");
				builder.OpenElement(49, "p");
				builder.AddAttribute(50, "class", "ml-2 text-white text-2xl");
				builder.AddContent(51, ShortTitleLength);
				builder.AddContent(52, " / 100");
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(53, "\r\n                ");
				builder.OpenElement(54, "button");
				builder.AddAttribute(55, "class", "btn1 mt-4");
				// The button type keeps a click from also submitting the form, so a click calls
				// AddShortNote once, through onclick only.
				builder.AddAttribute(55, "type", "button");
				builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddShortNote));
				builder.AddMarkupContent(57, "Kurz Notiz hinzufügen");
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}

			if (!isConnected)
			{
				builder.AddMarkupContent(58, "<div class=\"absolute top-16 right-32 m-6\"><span class=\"btn3\" style=\"padding-left: 0.2em; padding-right: 0.2em;\" href=\"/create\"><span class=\"noInternetIcon\"></span></span></div>");
			}

			builder.OpenElement(59, "div");
			builder.AddAttribute(60, "class", "KalenderFlex");

			// Kalender
			builder.OpenElement(61, "div");
			builder.AddAttribute(62, "class", "calendar mtResp");
			builder.OpenElement(63, "div");
			builder.AddAttribute(64, "class", "calendar-header");
			builder.OpenElement(65, "button");
			builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousMonth));
			builder.AddContent(67, "<");
			builder.CloseElement();
			builder.AddMarkupContent(68, "\r\n                ");
			builder.OpenElement(69, "h2");
			builder.AddContent(70, CurrentMonthYear);
			builder.CloseElement();
			builder.AddMarkupContent(71, "\r\n                ");
			builder.OpenElement(72, "button");
			builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextMonth));
			builder.AddContent(74, ">");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(75, "\r\n\r\n            ");

			builder.OpenElement(76, "div");
			builder.AddAttribute(77, "class", "calendar-weekdays");
			// ShortestDayNames always starts with Sunday. That matches GenerateCalendarDays, which
			// pads by DayOfWeek with Sunday as 0, so the headers line up with the cells.
			foreach (var dayName in CultureInfo.CurrentCulture.DateTimeFormat.ShortestDayNames)
			{
				builder.OpenElement(78, "div");
				builder.AddContent(79, dayName);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.AddMarkupContent(80, "\r\n\r\n            ");

			builder.OpenElement(81, "div");
			builder.AddAttribute(82, "class", "calendar-days");
			foreach (var day in CalendarDays)
			{
				builder.OpenElement(83, "div");
				builder.AddAttribute(84, "class", GetDayClass(day));
				// The foreach variable is new on each iteration, so every cell's lambda selects
				// its own date.
				builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectDate(day)));
				builder.AddContent(86, day.Day);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(87, "\r\n\r\n        ");

			// Notizen des gewählten Tages
			builder.OpenElement(88, "div");
			builder.AddAttribute(89, "class", "flex mtResp KalenderNotes");
			builder.OpenElement(90, "div");
			builder.AddAttribute(91, "class", "flex flex-col text-white items-center mt-16");
			builder.AddMarkupContent(92, "<h2 class=\"text-2xl m-0 mt-2 mb-2 w-full text-center\">Online Notizen:</h2>");

			if (notes != null && notes.Any())
			{
				builder.OpenElement(93, "div");
				builder.AddAttribute(94, "class", "h-full flex flex-wrap justify-center mb-4");
				foreach (var note in notes)
				{
					// DateTime equality compares the full tick value and ignores Kind. Only a note
					// whose parsed time is exactly midnight of the selected day is listed.
					if (note.DateTime == SelectedDate)
					{
						// Inside a region, RenderNoteCard's sequence numbers start again at 0
						// without clashing with this method's numbers.
						builder.OpenRegion(95);
						RenderNoteCard(builder, $"/notizen/{note.Id}", note.Title, note.Color, note.brightness, note.Topic, note.Note);
						builder.CloseRegion();
					}
				}
				builder.CloseElement();
			}
			// noOnlineNotes and noLocalNotes are set only in SelectDate. Until a day is clicked, the
			// "no notes" hints stay hidden even when the selected day is empty.
			if (noOnlineNotes)
			{
				builder.AddMarkupContent(146, "<p class=\"p-2 px-4 rounded-sm bg-akzent text-Text-Dunkel w-fit\">Keine Online Wichtige Notizen, am heutigen Tag.</p>");
			}

			builder.AddMarkupContent(147, "<h2 class=\"text-2xl m-0 mt-4 mb-2 w-full text-center\">Lokale Notizen:</h2>");
			if (localNotes != null && localNotes.Any())
			{
				builder.OpenElement(148, "div");
				builder.AddAttribute(149, "class", "h-full flex flex-wrap justify-center mb-4");
				foreach (var local in localNotes)
				{
					if (local.DateTime == SelectedDate)
					{
						builder.OpenRegion(150);
						RenderNoteCard(builder, $"/notizen/local/{local.Id}", local.Title, local.Color, local.brightness, local.Topic, local.Notiz);
						builder.CloseRegion();
					}
				}
				builder.CloseElement();
			}
			if (noLocalNotes)
			{
				builder.AddMarkupContent(201, "<p class=\"p-2 px-4 rounded-sm bg-akzent text-Text-Dunkel w-fit\">Keine Lokale Wichtige Notizen, am heutigen Tag.</p>");
			}
			builder.CloseElement();
			builder.AddMarkupContent(202, "\r\n            ");

			// Kurznotizen
			builder.OpenElement(203, "div");
			builder.AddAttribute(204, "class", "text-white mt-16 ml-4 shortNotes");
			builder.AddMarkupContent(205, "<h2 class=\"text-2xl m-0 mt-2 mb-2 w-full text-center\">Kurznotizen:</h2>");
			if (shortNotes != null && shortNotes.Any())
			{
				foreach (var note in shortNotes)
				{
					if (note.DateTime == SelectedDate)
					{
						builder.OpenElement(206, "div");
						builder.AddAttribute(207, "class", "w-full h-fit bg-white text-black p-2 rounded-sm text-md mb-2 flex justify-between");
						builder.AddContent(208, note.Title);
						builder.AddMarkupContent(209, "\r\n                                ");
						builder.OpenElement(210, "span");
						builder.AddAttribute(211, "class", "trashRed cursor-pointer");
						// Each delete icon captures its own note and passes it to DeleteShortNote.
						builder.AddAttribute(212, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteShortNote(note)));
						builder.CloseElement();
						builder.CloseElement();
					}
				}
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		private static void RenderNoteCard(RenderTreeBuilder builder, string href, string title, string color, double brightness, string topic, string text)
		{
			// Colours darker than 0.4 get white text. For example "#336699" gives 0.372 and so
			// white text, while "#fff" gives 1.0 and black.
			var textColor = brightness < 0.4 ? "white" : "black";

			builder.OpenElement(0, "a");
			builder.AddAttribute(1, "href", href);
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "style", "background-color: " + color + "; color: " + textColor + ";");
			builder.AddAttribute(4, "class", "border border-t-2 border-gray-300 rounded-2xl m-1 KalenderNote");
			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "class", "flex flex-row m-0 p-0");
			builder.OpenElement(7, "h1");
			builder.AddAttribute(8, "class", "text-left font-bold text-4xl p-1 mb-0 pb-0 break-words grow ml-2");
			builder.AddContent(9, title);
			builder.CloseElement();
			builder.AddMarkupContent(10, "\r\n                                            <div class=\"flex-grow\"></div>");
			builder.OpenElement(11, "p");
			builder.AddAttribute(12, "class", "text-4xl m-2  pt-4");
			builder.OpenElement(13, "span");
			builder.AddAttribute(14, "style", "filter: " + (brightness < 0.4 ? "invert(1)" : "none") + ";");
			builder.AddAttribute(15, "class", GetTopicIcon(topic));
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(16, "\r\n                                        ");
			builder.OpenElement(17, "hr");
			builder.AddAttribute(18, "class", "border-t-1");
			builder.AddAttribute(19, "style", "border-color: " + textColor + ";");
			builder.CloseElement();
			builder.AddMarkupContent(20, "\r\n                                        ");
			builder.OpenElement(21, "p");
			builder.AddAttribute(22, "class", "p-1 break-words");
			// Each line of the note text becomes its own span followed by a line break. A "\r\n"
			// ending leaves the "\r" inside the line text.
			foreach (var line in text.Split('\n'))
			{
				builder.OpenElement(23, "span");
				builder.AddContent(24, line);
				builder.AddMarkupContent(25, "<br>");
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		private static string GetTopicIcon(string topic)
		{
			// Maps the topic label to an icon class. A null topic or any unlisted label falls
			// through to the sticky-note icon.
			switch (topic)
			{
				case "Wichtig":
					return "bi notification-important";
				case "Einfach eine Notiz":
					return "bi notes";
				case "Info":
					return "bi info-circle";
				case "Termin":
					return "bi date-range";
				case "Merken":
					return "bi remember-me";
				default:
					return "bi sticky-note";
			}
		}

		/// <summary>
		/// Runs before OnInitializedAsync, so the grid exists for the first render. The
		/// platform-based isMobile is later replaced by the width check in UpdateWindowWidth.
		/// </summary>
		protected override async void OnInitialized()
		{

				GenerateCalendarDays();
				
				isMobile = DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS;
				
			
		}

		protected override async Task OnInitializedAsync()
		{
				await FetchNotes();
				// Selecting today here does not run SelectDate, so both "no notes" flags stay
				// false until the user clicks a day.
				SelectedDate = CurrentDate;
				isConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;
				Connectivity.ConnectivityChanged += OnConnectivityChanged;
				// Registers this component so the JavaScript resize handler can call the
				// [JSInvokable] UpdateWindowWidth(int) below. Dispose releases the reference.
				_dotNetRef = DotNetObjectReference.Create(this);
				await JSRuntime.InvokeVoidAsync("registerResizeCallback", _dotNetRef);
				// Asks getWindowWidth for the current width, so a wide window starts with the long
				// label.
				await UpdateWindowWidth();
				
			
		}

		/// <summary>
		/// Pulls the width once through getWindowWidth. Later changes arrive via the JSInvokable
		/// overload with the same name.
		/// </summary>
		private async Task UpdateWindowWidth()
		{
			var width = await JSRuntime.InvokeAsync<int>("getWindowWidth");
			windowWidth = width;
			isMobile = windowWidth <= 768; // Annahme: Mobile-Breite ist 768px oder kleiner
		}

		/// <summary>
		/// Example for March 2024: the 1st is a Friday (DayOfWeek 5), so February 25–29 fill the
		/// first five cells, March adds 31 days, and 42 − 36 = 6 April days complete the grid.
		/// </summary>
		private void GenerateCalendarDays()
		{
			CalendarDays.Clear();

			var firstDayOfMonth = new DateTime(CurrentDate.Year, CurrentDate.Month, 1);
			var lastDayOfMonth = firstDayOfMonth.AddMonths(1).AddDays(-1);

			// Tage des letzten Monats hinzufügen
			for (int i = 0; i < (int)firstDayOfMonth.DayOfWeek; i++)
			{
				// Equals firstDayOfMonth.AddDays(i - DayOfWeek), counting up from the Sunday that
				// starts the first row.
				CalendarDays.Add(firstDayOfMonth.AddDays(-((int)firstDayOfMonth.DayOfWeek) + i));
			}

			// Aktuelle Monatstage hinzufügen
			for (int i = 1; i <= lastDayOfMonth.Day; i++)
			{
				CalendarDays.Add(new DateTime(CurrentDate.Year, CurrentDate.Month, i));
			}

			// Tage des nächsten Monats hinzufügen, um die letzte Woche aufzufüllen
			int remainingDays = 42 - CalendarDays.Count;
			for (int i = 1; i <= remainingDays; i++)
			{
				CalendarDays.Add(lastDayOfMonth.AddDays(i));
			}
		}

		private void PreviousMonth()
		{
			// AddMonths clamps the day to the target month's length, so March 31 becomes February
			// 29 in 2024. The month is still correct, which is all the grid needs.
			CurrentDate = CurrentDate.AddMonths(-1);
			GenerateCalendarDays();

		}

		private void NextMonth()
		{
			CurrentDate = CurrentDate.AddMonths(1);
			GenerateCalendarDays();
		}

		/// <summary>
		/// Scans both lists with the same exact-equality test that BuildRenderTree uses, so a flag
		/// is true exactly when that section lists nothing for the date.
		/// </summary>
		private void SelectDate(DateTime date)
		{
			SelectedDate = date;
			noOnlineNotes = true;
			if (notes != null)
			{
				foreach(var note in notes)
				{
					var dateOfNote = note.DateTime;
					if (dateOfNote == SelectedDate)
					{
						noOnlineNotes = false;
					}
				}
			}

			noLocalNotes = true;
			if (localNotes != null)
			{
				foreach (var note in localNotes)
				{
					var dateOfNote = note.DateTime;
					if (dateOfNote == SelectedDate)
					{
						noLocalNotes = false;
					}
				}
			}
		}


		/// <summary>
		/// Builds a space-separated class list, for example "calendar-day notesOnThisDay selected
		/// today" for today when it holds a note.
		/// </summary>
		private string GetDayClass(DateTime day)
		{
			var classes = new List<string> { "calendar-day" };
			if(notes != null)
			{
				foreach (var n in notes)
				{
					if (n.DateTime == day)
					{
						classes.Add("notesOnThisDay");
					}
				}
			}
			if(localNotes != null)
			{
				foreach (var local in localNotes)
				{
					if (local.DateTime == day)
					{
						classes.Add("notesOnThisDay");
					}
				}
			}
			// Months are compared without the year. Since the grid spans at most three consecutive
			// months, a different Month always means a neighbouring month.
			if (day.Month != CurrentDate.Month)
			{
				classes.Add("other-month");
			}
			if (day == SelectedDate)
				classes.Add("selected");
			// Compares date parts only, so the cell for today is marked whatever the time of
			// DateTime.Today.
			if (day.Date == DateTime.Today)
				classes.Add("today");

			return string.Join(" ", classes);
		}


		/// <summary>
		/// Replaces notes, localNotes and shortNotes in that order. The online part is wrapped in
		/// try/catch; the database reads come after it.
		/// </summary>
		private async Task FetchNotes()
		{
			loading = true;

			id = Preferences.Get("id", 0);

			var data = new
			{
				id = id
			};

			try
			{
				// The relative path is resolved against the injected HttpClient's BaseAddress.
				var requestMessage = new HttpRequestMessage(HttpMethod.Post, "api/ZalmeVel/CyvaTra/getAllNotes")
				{
					Content = new StringContent(JsonSerializer.Serialize(data))
				};
				requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

				var response = await Http.SendAsync(requestMessage);

				if (response.IsSuccessStatusCode)
				{
					// Online-Notizen abrufen
					var responseData = await response.Content.ReadFromJsonAsync<ResponseData>();
					notes = responseData?.Data ?? new List<NoteClass>();

					foreach (var note in notes)
					{
						if (note.Date != null)
						{
							// RoundtripKind keeps a trailing "Z" as a UTC value and converts an
							// explicit offset to local time. Equality later ignores Kind, so only
							// the resulting clock value matters.
							var dateTime = DateTime.Parse(note.Date, null, System.Globalization.DateTimeStyles.RoundtripKind);
							note.DateTime = dateTime;
						}

						// This throws for any colour that is not three or six hex digits. Inside
						// the try block, that replaces the whole online list with the single
						// "Exception" entry.
						var rgb = HexToRgb(note.Color);
						note.brightness = CalculateBrightness(rgb.r, rgb.g, rgb.b);
					}
				}
				else
				{
					// Eventuell fehlerhafte Antwort anzeigen
					notes = new List<NoteClass>
				{
					new NoteClass { Title = "Error", Note = response.ReasonPhrase ?? "Unknown error" }
				};
				}
			}
			catch (Exception ex)
			{
				// Fehler bei der Verarbeitung der Antwort
				notes = new List<NoteClass>
			{
				new NoteClass { Title = "Exception", Note = ex.Message }
			};
			}

			// Lokale Notizen aus der Datenbank abrufen
			localNotes = await Database.GetNotesAsync();

			foreach (var localNote in localNotes)
			{
				if (localNote.Date != null)
				{
					var dateTime = DateTime.Parse(localNote.Date, null, System.Globalization.DateTimeStyles.RoundtripKind);
					localNote.DateTime = dateTime;
				}

				var rgb = HexToRgb(localNote.Color);
				localNote.brightness = CalculateBrightness(rgb.r, rgb.g, rgb.b);
			}

			// Short notes come only from the database and have no colour or brightness to compute.
			shortNotes = await Database.ShortGetNotesAsync();

			loading = false;
		}


		/// <summary>
		/// The connectivity event can fire outside a Blazor event handler and on another thread, so
		/// a rerender is requested explicitly through the renderer's dispatcher.
		/// </summary>
		private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
			isConnected = e.NetworkAccess == NetworkAccess.Internet;
			InvokeAsync(StateHasChanged);
		}

		public void Dispose()
		{
			_dotNetRef?.Dispose();
			Connectivity.ConnectivityChanged -= OnConnectivityChanged;
		}

		private void OnInputShortNote(ChangeEventArgs e)
		{
			// Runs on each keystroke, so the counter and border update before the field loses
			// focus.
			ShortTitle = e.Value?.ToString();
			ShortTitleLength = ShortTitle.Length;
			StateHasChanged();
		}

		/// <summary>
		/// The note is dated with SelectedDate, which is today after startup but is the clicked day
		/// once the user has chosen another one. The whole list is reloaded after the save.
		/// </summary>
		private async Task AddShortNote()
		{
			var note = new ShortNote
			{
				Title = ShortTitle,
				DateTime = SelectedDate
			};

			await Database.ShortSaveNoteAsync(note);
			shortNotes = await Database.ShortGetNotesAsync();

			ShortTitle = ""; // Eingabefeld zurücksetzen
			ShortTitleLength = 0;
			showShortNoteInputField = false;
		}

		/// <summary>
		/// Reloads the full short-note list after the delete rather than removing the entry in
		/// memory.
		/// </summary>
		private async Task DeleteShortNote(ShortNote note)
		{
			await Database.ShortDeleteNoteAsync(note);
			shortNotes = await Database.ShortGetNotesAsync();
		}



		/// <summary>
		/// Called from the JavaScript resize callback registered in OnInitializedAsync.
		/// StateHasChanged re-renders so the short-note label switches between its long and short
		/// text.
		/// </summary>
		[JSInvokable]
		public Task UpdateWindowWidth(int width)
		{
			windowWidth = width;
			isMobile = windowWidth <= 768; // Anpassbar nach Bedarf
			StateHasChanged();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Shape of one online note as returned by the API. DateTime and brightness are not filled
		/// from the JSON but set afterwards by FetchNotes.
		/// </summary>
		private class NoteClass
		{
			public int Id { get; set; }
			public int UserId { get; set; }
			public DateTime CreatedAt { get; set; }
			public string Title { get; set; } = string.Empty;
			public string Note { get; set; } = string.Empty;
			public string Color { get; set; } = "#fff";
			public string Topic { get; set; }
			public string Date { get; set; }
			public DateTime DateTime { get; set; }

			public double brightness { get; set; }
		}

		/// <summary>
		/// Wrapper for the API response, whose note array sits under a data property.
		/// </summary>
		private class ResponseData
		{
			public List<NoteClass> Data { get; set; }
		}

		/// <summary>
		/// Splits a "#RRGGBB" or "RRGGBB" string into its three channels, e.g. "#FF8000" gives
		/// (255, 128, 0). The three-digit form, such as the NoteClass default "#fff", is widened to
		/// six digits first.
		/// </summary>
		private static (int r, int g, int b) HexToRgb(string hex)
		{
			// Entferne das '#' Zeichen, falls vorhanden
			if (hex.StartsWith("#"))
			{
				hex = hex.Substring(1);
			}

			// Kurzform mit drei Ziffern auf sechs erweitern, "fff" wird "ffffff"
			if (hex.Length == 3)
			{
				// Each character is doubled, so "a3c" becomes "aa33cc".
				hex = string.Concat(hex.Select(c => new string(c, 2)));
			}

			// Sicherstellen, dass die Länge des Hex-Strings 6 ist
			if (hex.Length != 6)
			{
				throw new ArgumentException("Hex-Farbwert muss 6 Zeichen lang sein.");
			}

			// Convert hex string to RGB
			int r = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
			int g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
			int b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);

			return (r, g, b);
		}

		/// <summary>
		/// The weights 0.2126, 0.7152 and 0.0722 add up to 1, so the result lies between 0 (black)
		/// and 1 (white).
		/// </summary>
		private static double CalculateBrightness(int r, int g, int b)
		{
			// Normalise RGB values to a range between 0 and 1
			double normalizedR = r / 255.0;
			double normalizedG = g / 255.0;
			double normalizedB = b / 255.0;

			// Use the luminance formula
			return 0.2126 * normalizedR + 0.7152 * normalizedG + 0.0722 * normalizedB;
		}

	}

}
