using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading;
using System.Xml.Linq;
using BrateVex.Pub.Common;
using BrateVex.Pub.Common.DataObjects;
using BrateVex.Pub.Common.DataObjects.dsoExportData;
using BrateVex.Pub.Common.DataObjects.dsoImportData;
using BrateVex.Pub.Common.DataObjects.dsoPartnerCounters;
using BrateVex.Pub.Common.DataObjects.dsoTransactionList;
using BrateVex.Pub.Common.EnumSdkServices;
using BrateVex.Pub.Common.Wcf;
using DorveRixStandIn;
using Xunit;

namespace DranonoIntSvcs.Tests
{
	/// <summary>
	/// The program (DranonoIntSvcs.exe, a process of its own) started for a scheduler user whose
	/// TmSaasSchedulerData.xml (made from the shipped sample) holds due events, with the DorveRix
	/// stand-in in this process and an accounting folder for the framework stand-in.
	/// </summary>
	public sealed class SchedulerRun : IDisposable
	{
		/// <summary>
		/// Upper bound in seconds for each wait on the program. WaitFor checks once a second, so a
		/// slow start or a stuck event fails after three minutes rather than at once.
		/// </summary>
		public const int RunSeconds = 180;
		public static readonly string RepoRoot = FindRepoRoot();
		/// <summary>
		/// A fresh folder per run, so runs started side by side never share a ports file, a
		/// schedule or received requests.
		/// </summary>
		public readonly string Root = Path.Combine(Path.GetTempPath(), "schtests-" + Guid.NewGuid().ToString("N"));
		public readonly string Hosted, Accounting, ImportFolder;
		public readonly StandIn StandIn;
		private readonly string _user = WindowsIdentity.GetCurrent().Name;
		private Process _program;

		public SchedulerRun()
		{
			// Hosted keeps its trailing separator because file names are appended to it directly,
			// as for the ports file below.
			Hosted = Path.Combine(Root, "hosted") + Path.DirectorySeparatorChar;
			Accounting = Path.Combine(Root, "accounting");
			ImportFolder = Path.Combine(Root, "import");
			// The user folder replaces the backslash of a domain name with an underscore.
			// ScheduleFile must use the same replacement, or the program and the test look in
			// different places.
			Directory.CreateDirectory(Path.Combine(Hosted, _user.Replace(@"\", "_")));
			Directory.CreateDirectory(Accounting);
			Directory.CreateDirectory(ImportFolder);
			// Registers the current user as the scheduler user, on a port no other run in this
			// process was given.
			new XElement("UserInformation", new XElement("User", new XAttribute("UserName", _user), new XAttribute("Port", FreePort()),
				new XAttribute("IsSchedulerUser", "True"))).Save(Hosted + "DranonoIntegrationServiceUserPorts.xml");
			for (int attempt = 1; ; attempt++)
			{
				StandIn = new StandIn(FreePort(), Path.Combine(Root, "dorverix"));
				StandIn.Service.PostProcessDelay = 500;
				try
				{
					StandIn.Start();
					break;
				}
				catch (Exception) when (attempt < 3)
				{
					StandIn.Dispose(); // its port or listener was taken meanwhile (runs start side by side)
				}
			}
			// Every run answers SchedulerRequest with a plain success. Tests add the answers for
			// the other kinds.
			Keep(SdkInterfaces.SchedulerRequest, null);
		}

		/// <summary>The scheduler file: DranonoScheduler's "user\TmSaasSchedulerData.xml" under MONO_IOMAP=all.</summary>
		public string ScheduleFile
		{
			get { return Path.Combine(Hosted, _user.Replace(@"\", "_"), "TmSaasSchedulerData.xml"); }
		}

		public void Keep(SdkInterfaces kind, DataSetObject data, bool deactivate = false)
		{
			var response = new Response { WcfStatus = WcfStatus.Success, DeactivateScheduler = deactivate };
			response.UserControl1.ControlData = data;
			response.ResponseParameters["FolderID"] = 0;
			Store.Write(StandIn.Store.PathOf("events/" + kind + ".xml"), response);
		}

		/// <summary>The shipped sample's configuration pointed at the stand-in, with these events and their patterns.</summary>
		public void Schedule(params XElement[] eventsAndPatterns)
		{
			XDocument doc = XDocument.Load(Path.Combine(RepoRoot, "007_LanleTix", "TmSaasSchedulerData.xml"));
			doc.Root.Element("ScheduleConfiguration").Element("DorveRixServices").Value = StandIn.ServiceAddress;
			doc.Root.Elements().Where(e => e.Name != "ScheduleConfiguration").Remove();
			doc.Root.Add(eventsAndPatterns);
			doc.Save(ScheduleFile);
		}

		/// <summary>
		/// next goes into NextRunDate unchanged. The first test compares an untouched event's
		/// NextRunDate with it as text.
		/// </summary>
		public static XElement Event(int id, int type, string next, int frequency, bool enabled = true, int endType = 0, int occurrences = 0)
		{
			return new XElement("ScheduledEvents", new XElement("EventId", id), new XElement("EventTypeId", type),
				new XElement("EventName", "Event " + id), new XElement("IsEnabled", enabled), new XElement("StartDate", "2026-01-04T00:00:00"),
				new XElement("NextRunDate", next), new XElement("FrequencyType", frequency), new XElement("EndType", endType),
				new XElement("Occurrences", occurrences), new XElement("EmailNotification", false), new XElement("WarningEmailNotification", false),
				new XElement("SendTo", ""), new XElement("EventSettings", ""), new XElement("IsCloud", false));
		}

		/// <summary>
		/// The element name picks the pattern kind, and EventId ties it to the event of that id.
		/// </summary>
		public static XElement Pattern(string name, int id, params object[] fields)
		{
			return new XElement(name, new XElement("EventId", id), fields);
		}

		/// <summary>Starts the program as the README says, pointed at this run's folders.</summary>
		public void StartProgram()
		{
			string exe = Path.Combine(RepoRoot, "007_LanleTix", "bin", "Debug", "DranonoIntSvcs.exe");
			var psi = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) };
			// These variables point the program at this run's folders. MONO_IOMAP=all lets Mono
			// resolve Windows-style separators and letter case on this file system.
			psi.EnvironmentVariables["HostedClientDataPath"] = Hosted;
			psi.EnvironmentVariables["AccountingDataPath"] = Accounting;
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			// The program's event log goes to files under Root, which EventLogText reads.
			psi.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Root, "eventlog");
			_program = Process.Start(psi);
		}

		/// <summary>An event element of the scheduler file as it is now.</summary>
		public XElement EventNow(int id)
		{
			// A read that fails, or finds no single event with the id, is retried five times 200
			// ms apart. The sixth failure is thrown to the caller.
			for (int i = 0; ; i++)
			{
				try
				{
					return XDocument.Load(ScheduleFile).Root.Elements("ScheduledEvents").Single(e => (int)e.Element("EventId") == id);
				}
				catch (Exception) when (i < 5)
				{
					Thread.Sleep(200); // caught while the program writes it
				}
			}
		}

		/// <summary>
		/// Polls once a second until done or the deadline, then checks once more, so a condition
		/// met during the last sleep still counts.
		/// </summary>
		public bool WaitFor(Func<bool> done, int seconds)
		{
			for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(1000))
			{
				if (done())
					return true;
			}
			return done();
		}

		public string[] ReceivedKinds()
		{
			// Received file names have six characters before the event kind. Substring(6) keeps
			// the kind, and a shorter name throws.
			return Directory.GetFiles(StandIn.Store.PathOf("received")).Select(f => Path.GetFileNameWithoutExtension(f).Substring(6)).ToArray();
		}

		public string EventLogText()
		{
			string dir = Path.Combine(Root, "eventlog");
			// No folder means nothing has been logged yet, which reads as empty text.
			return Directory.Exists(dir) ? string.Join("\n", Directory.GetFiles(dir, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText)) : "";
		}

		public void Dispose()
		{
			try { _program?.Kill(); _program?.WaitForExit(10000); } catch (Exception) { }
			StandIn.Dispose();
			// A failed delete is retried after 500 ms, at most three tries. A folder left behind
			// does not fail the test.
			for (int i = 0; i < 3 && Directory.Exists(Root); i++)
			{
				try { Directory.Delete(Root, true); } catch (Exception) { Thread.Sleep(500); }
			}
		}

		/// <summary>
		/// Shared by every run in the process. The lock keeps runs starting side by side from being
		/// handed the same port.
		/// </summary>
		private static readonly HashSet<int> _portsGiven = new HashSet<int>();

		/// <summary>A free port, never the same twice in this process (runs start side by side).</summary>
		private static int FreePort()
		{
			lock (_portsGiven)
			{
				while (true)
				{
					var listener = new TcpListener(IPAddress.Loopback, 0);
					listener.Start();
					int port = ((IPEndPoint)listener.LocalEndpoint).Port;
					listener.Stop();
					// A port is handed out only if neither it nor the next one was recorded
					// before. A port whose neighbour was taken stays recorded and is skipped from
					// then on.
					if (_portsGiven.Add(port) && _portsGiven.Add(port + 1))
						return port;
				}
			}
		}

		private static string FindRepoRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "EnterpriseApplications.sln")))
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			return dir;
		}
	}

	public class SchedulerTests
	{

		[Fact]
		public void Program_start_runs_the_due_Send_Import_Export_and_RunReport_events_and_moves_their_dates()
		{
			using (var run = new SchedulerRun())
			{
				var companies = new dsoTransactionList();
				// ImportFileSelection 1 with a local path: the import event picks up orders.csv
				// from this folder.
				companies.BspCompanys.Add(new droBspCompanys { BspCompanyID = 1, CompanyName = "Main", ImportFileSelection = 1, ImportFileLocalPath = run.ImportFolder });
				// PartnerConfigID 5 ties the partner row to the framework configuration row below.
				companies.CompanysIDs.Add(new droCompanysIDs { CompanyIDs = "<_x0040_AccountTable EDIPartnerName=\"ACME\" BspCompanyID=\"1\" PartnerConfigID=\"5\" />" });
				companies.FrameworkConfiguration.Add(new droFrameworkConfiguration { PartnerConfigID = 5, FormatName = "SalesOrder", FormatConfigID = 9, FrameworkConfig = "<Parameters />" });
				run.Keep(SdkInterfaces.TransactionList, companies);
				run.Keep(SdkInterfaces.TxnFormatConfiguration, companies);
				var export = new dsoExportData();
				export.ExportData.Add(new droExportData
				{
					FileGuid = "f1", BspCompanyID = 1, IntegrationType = 1,
					MainData = "<Transactions><Transaction><TransactionType>SalesOrder</TransactionType><AccountID>ACME</AccountID></Transaction></Transactions>"
				});
				run.Keep(SdkInterfaces.Export, export);
				var counters = new dsoPartnerCountersData();
				// This counter value comes back as the TransactionID of the exported record in the
				// accounting folder.
				counters.PartnerCounters.Add(new droPartnerCounters { CounterValue = "1001" });
				run.Keep(SdkInterfaces.PartnerCounters, counters);
				run.Keep(SdkInterfaces.TxnFormatConfigUpdate, null);
				run.Keep(SdkInterfaces.Import, new dsoImportData());
				run.Keep(SdkInterfaces.SendTransactions, null);
				run.Keep(SdkInterfaces.ShipmentRegistration, null);
				File.WriteAllText(Path.Combine(run.ImportFolder, "orders.csv"), "PO-77,ACME,WID-100,3");

				// Events holding due have a date already passed, so they run when the program
				// starts. future is three days ahead, so event 6 must stay untouched.
				string due = "2026-01-05T00:00:00", future = DateTime.Today.AddDays(3).ToString("s");
				// Frequency 0, 1 and 2 go with the daily, weekly and monthly patterns below,
				// matched by EventId. Event 4 ends after two occurrences. Events 5 and 6 have no
				// pattern and must not run.
				run.Schedule(
					SchedulerRun.Event(1, SCHEDULER_DEFINITIONS.EVENT_TYPE_SEND, due, 0),
					SchedulerRun.Event(2, SCHEDULER_DEFINITIONS.EVENT_TYPE_IMPORT, due, 1),
					SchedulerRun.Event(3, SCHEDULER_DEFINITIONS.EVENT_TYPE_EXPORT, due, 2),
					SchedulerRun.Event(4, SCHEDULER_DEFINITIONS.EVENT_TYPE_RUN_REPORT, due, 0, endType: 1, occurrences: 2),
					SchedulerRun.Event(5, SCHEDULER_DEFINITIONS.EVENT_TYPE_SEND, due, 0, enabled: false),
					SchedulerRun.Event(6, SCHEDULER_DEFINITIONS.EVENT_TYPE_SEND, future, 0),
					SchedulerRun.Pattern("ScheduleDaily", 1, new XElement("OptionsType", 0), new XElement("Interval", 1), new XElement("IntervalType", 0)),
					SchedulerRun.Pattern("ScheduleWeekly", 2, new XElement("Interval", 1), new XElement("Sunday", true), new XElement("Monday", false),
						new XElement("Tuesday", false), new XElement("Wednesday", false), new XElement("Thursday", false), new XElement("Friday", false), new XElement("Saturday", false)),
					SchedulerRun.Pattern("ScheduleMonthly", 3, new XElement("OptionsType", 0), new XElement("MonthInterval", 1), new XElement("DayInterval", 1),
						new XElement("WeekNumber", 1), new XElement("WeekDay", 0)),
					SchedulerRun.Pattern("ScheduleDaily", 4, new XElement("OptionsType", 0), new XElement("Interval", 1), new XElement("IntervalType", 0)));
				// Expected dates are counted from this moment, so a run that crosses midnight
				// shifts them by a day.
				DateTime today = DateTime.Today;

				run.StartProgram();
				Assert.True(run.WaitFor(() => new[] { 1, 2, 3, 4 }.All(id => run.EventNow(id).Element("LastRunDate") != null), SchedulerRun.RunSeconds),
					"not all due events ran: " + string.Join(",", run.ReceivedKinds()));

				Func<int, DateTime?> next = id => (DateTime?)run.EventNow(id).Element("NextRunDate");
				Assert.Equal(today.AddDays(1), next(1));                                   // daily
				// Next Sunday strictly after today: on a Wednesday (3) that is 4 days ahead, on a
				// Sunday (0) a full 7.
				Assert.Equal(today.AddDays(7 - (int)today.DayOfWeek), next(2));           // weekly, Sundays
				// The first of next month.
				Assert.Equal(new DateTime(today.Year, today.Month, 1).AddMonths(1), next(3)); // monthly, day 1
				Assert.Null(next(4));                                                      // 2 occurrences: ended
				Assert.Null(run.EventNow(5).Element("LastRunDate"));                       // disabled
				Assert.Null(run.EventNow(6).Element("LastRunDate"));                       // not yet due
				Assert.Equal(future, (string)run.EventNow(6).Element("NextRunDate"));

				// Each job reached the stand-ins: the import file, the send, the report, and the export
				// written into the accounting system with the platform's document number.
				string[] kinds = run.ReceivedKinds();
				Assert.Contains(SdkInterfaces.SendTransactions.ToString(), kinds);
				Assert.Contains(SdkInterfaces.ShipmentRegistration.ToString(), kinds);
				// The line of orders.csv must arrive inside some request.
				Assert.Contains(Directory.GetFiles(run.StandIn.Store.PathOf("received")), f => File.ReadAllText(f).Contains("PO-77,ACME,WID-100,3"));
				string[] files = Directory.GetFiles(run.Root, "*", SearchOption.AllDirectories);
				// The imported file is moved into a folder whose name holds "_Archive".
				Assert.True(files.Any(f => f.Contains("_Archive") && f.Contains("orders")), string.Join("\n", files));
				Assert.True(File.Exists(Path.Combine(run.Accounting, "Transactions.xml")), "export not written; requests: " + string.Join(",", kinds));
				XElement written = XDocument.Load(Path.Combine(run.Accounting, "Transactions.xml")).Root.Elements().Single();
				Assert.Equal("1001", (string)written.Element("TransactionID"));
				Assert.Equal("ACME", (string)written.Element("AccountID"));
			}
		}

		/// <summary>
		/// Both start fields are reset on every call, so a result never depends on earlier calls on
		/// the same recurrence. now goes in as text in the current culture's format.
		/// </summary>
		private static DateTime Next(TcSchRecurrenceBase r, DateTime start, DateTime now)
		{
			r.StartTime = start;
			r.NextRunTime = start;
			return r.GetNextRecurrenceStartTime(now.ToString());
		}

		[Fact]
		public void Recurrence_rules_give_the_next_run_date()
		{
			var factory = new TcSchRecurrenceFactory();
			var start = new DateTime(2026, 12, 1, 6, 0, 0); // a Tuesday

			// Daily: every 2 days; every 6 hours; every weekday (Friday evening gives Monday).
			var daily = factory.CreateRecurrence(0);
			daily.PatternInterval = 2;
			// Every 2 days from the 1st at 06:00 gives the 13th and the 15th. After the 14th at
			// 10:00, the next is the 15th.
			Assert.Equal(new DateTime(2026, 12, 15, 6, 0, 0), Next(daily, start, new DateTime(2026, 12, 14, 10, 0, 0)));
			daily.PatternInterval = 6;
			daily.IntervalType = 1;
			// Steps of 6 hours from 06:00: 12:00 is the first one after 10:00.
			Assert.Equal(new DateTime(2026, 12, 14, 12, 0, 0), Next(daily, start, new DateTime(2026, 12, 14, 10, 0, 0)));
			// The weekday option still carries interval 6 and IntervalType 1 from above. The 18th
			// is a Friday, so the next weekday run is Monday the 21st.
			daily.OptionsType = 1;
			Assert.Equal(new DateTime(2026, 12, 21, 6, 0, 0), Next(daily, start, new DateTime(2026, 12, 18, 10, 0, 0)));

			// Weekly: every 2nd week on Monday and Friday, counted from the start's week.
			var weekly = factory.CreateRecurrence(1);
			weekly.PatternInterval = 2;
			weekly.Monday = true;
			weekly.Friday = true;
			// The 4th is the Friday of the start week.
			Assert.Equal(new DateTime(2026, 12, 4, 6, 0, 0), Next(weekly, start, new DateTime(2026, 12, 2, 10, 0, 0)));
			// After Saturday the 5th, the week of the 7th is skipped, so the next run is Monday
			// the 14th.
			Assert.Equal(new DateTime(2026, 12, 14, 6, 0, 0), Next(weekly, start, new DateTime(2026, 12, 5, 10, 0, 0)));

			// Monthly: day 31 falls on the month's last day; the last Friday of the month.
			var monthly = factory.CreateRecurrence(2);
			monthly.PatternInterval = 1;
			monthly.DayOfMonthInterval = 31;
			// After the 31st of January the next month is February, which has 28 days that year,
			// so the run falls on the 28th.
			Assert.Equal(new DateTime(2027, 2, 28, 6, 0, 0), Next(monthly, start, new DateTime(2027, 1, 31, 10, 0, 0)));
			monthly.OptionsType = 1;
			monthly.WeekNumber = 5;
			monthly.WeekDay = 5;
			// December's Fridays fall on the 4th, 11th, 18th and 25th. With no fifth Friday,
			// WeekNumber 5 gives the last one.
			Assert.Equal(new DateTime(2026, 12, 25, 6, 0, 0), Next(monthly, start, new DateTime(2026, 12, 14, 10, 0, 0)));

			// Ends: after 3 occurrences, or after the end date, there is no next run.
			var ending = factory.CreateRecurrence(0);
			ending.PatternInterval = 1;
			ending.EndType = 1;
			ending.Occurences = 3;
			// Three occurrences are the 1st, 2nd and 3rd, so after the 2nd the next is the 3rd.
			Assert.Equal(new DateTime(2026, 12, 3, 6, 0, 0), Next(ending, start, new DateTime(2026, 12, 2, 10, 0, 0)));
			// After the third occurrence, DateTime.MinValue stands for no next run.
			Assert.Equal(DateTime.MinValue, Next(ending, start, new DateTime(2026, 12, 3, 10, 0, 0)));
			ending.EndType = 2;
			ending.EndTime = new DateTime(2026, 12, 10);
			// The next daily run after the 10th at 10:00 would fall past EndTime, so none is
			// given.
			Assert.Equal(DateTime.MinValue, Next(ending, start, new DateTime(2026, 12, 10, 10, 0, 0)));
		}
	}

	/// <summary>Its own class, so its program run goes beside the other one.</summary>
	public class SchedulerDeactivateTests
	{
		[Fact]
		public void A_response_with_DeactivateScheduler_stops_the_scheduler()
		{
			using (var run = new SchedulerRun())
			{
				// Only the send event's answer carries DeactivateScheduler.
				run.Keep(SdkInterfaces.SendTransactions, null, deactivate: true);
				// ShipmentRegistration stays answerable, so its absence among the received
				// requests comes from the stop and not from a missing answer.
				run.Keep(SdkInterfaces.ShipmentRegistration, null);
				string due = "2026-01-05T00:00:00";
				run.Schedule(
					SchedulerRun.Event(1, SCHEDULER_DEFINITIONS.EVENT_TYPE_SEND, due, 0),
					SchedulerRun.Event(2, SCHEDULER_DEFINITIONS.EVENT_TYPE_RUN_REPORT, due, 0),
					SchedulerRun.Pattern("ScheduleDaily", 1, new XElement("OptionsType", 0), new XElement("Interval", 1), new XElement("IntervalType", 0)),
					SchedulerRun.Pattern("ScheduleDaily", 2, new XElement("OptionsType", 0), new XElement("Interval", 1), new XElement("IntervalType", 0)));

				run.StartProgram();
				// Waits for the program's log message that the scheduler stopped.
				Assert.True(run.WaitFor(() => run.EventLogText().Contains("Scheduler stopped successfully."), SchedulerRun.RunSeconds));
				Assert.NotNull(run.EventNow(1).Element("LastRunDate"));
				Assert.Null(run.EventNow(2).Element("LastRunDate"));
				Assert.DoesNotContain(SdkInterfaces.ShipmentRegistration.ToString(), run.ReceivedKinds());
			}
		}
	}
}
