/*
 * Runs end-to-end tests of the integration service. The fixture starts the DorveRixStandIn process
 * on a free loopback port and points the service's environment variables at a temporary folder.
 * Each test stores canned replies per SdkInterface with Keep and accounting lists as XML files
 * with Accounts, sends one request through TcIntegrationJsonService with Send, then checks the
 * reply and the requests the service forwarded, read back with Received. Received deletes what it
 * reads, so tests call it once before sending to drop earlier traffic, and canned reply files stay
 * in place for later tests of the class until overwritten.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Xml.Linq;
using BrateVex.Pub.Common.DataObjects;
using BrateVex.Pub.Common.DataObjects.dsoAddressSync;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkPartners;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkPlugIns;
using BrateVex.Pub.Common.DataObjects.dsoItemSync;
using BrateVex.Pub.Common.EnumPublic;
using BrateVex.Pub.Common.EnumSdkServices;
using BrateVex.Pub.Common.DataObjects.dsoTransactionList;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkKeys;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkEdiPartners;
using BrateVex.Pub.Common.DataObjects.dsoImportData;
using BrateVex.Pub.Common.DataObjects.dsoScheduler;
using BrateVex.Pub.Common.DataObjects.dsoExportData;
using BrateVex.Pub.Common.DataObjects.dsoLabelData;
using BrateVex.Pub.Common.DataObjects.dsoLabelTemplates;
using BrateVex.Pub.Common.DataObjects.dsoSystemIntActGetDetails;
using BrateVex.Pub.Common.Events;
using BrateVex.Pub.Common.Wcf;
using DorveRixStandIn;
using LanleTix;
using Xunit;

namespace DranonoIntSvcs.Tests
{
	/// <summary>
	/// The DorveRix stand-in (its own process, on a free port; hosted in the test's AppDomain its
	/// SignalR server spoils the WCF client settings under Mono) with the data it keeps per event,
	/// the accounting folder of the framework stand-in, and the local JSON service pointed at them.
	/// </summary>
	public sealed class SdkFixture : IDisposable
	{
		/// <summary>
		/// A fresh folder per fixture: the GUID in "N" format is 32 hex digits without dashes, so
		/// two runs never share files, and Dispose removes the whole tree.
		/// </summary>
		public readonly string Root = Path.Combine(Path.GetTempPath(), "sdktests-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Holds one XML file per accounting list, written by Accounts and read back by the export
		/// test.
		/// </summary>
		public readonly string Accounting;
		/// <summary>
		/// Passed to the process as --data; Keep writes under its events subfolder and Received
		/// reads and empties its received subfolder.
		/// </summary>
		public readonly string Data;
		public readonly string ServiceAddress;
		/// <summary>
		/// Its standard output is redirected so the constructor can wait for the ready line and
		/// then keep draining the pipe.
		/// </summary>
		private readonly Process _standIn;

		public SdkFixture()
		{
			Accounting = Path.Combine(Root, "accounting");
			Data = Path.Combine(Root, "dorverix");
			Directory.CreateDirectory(Accounting);
			// Environment variables are process-wide, which is why the Sdk collection turns off
			// parallel runs; this path ends with a directory separator, unlike AccountingDataPath.
			Environment.SetEnvironmentVariable("HostedClientDataPath", Path.Combine(Root, "client") + Path.DirectorySeparatorChar);
			Environment.SetEnvironmentVariable("AccountingDataPath", Accounting);
			// Binding to port 0 lets the OS pick a free port, and stopping the listener at once
			// frees it for the child process; the port is not reserved in between.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			// The Store instance is not kept; it is built on the data folder before the process is
			// started with that same folder.
			new Store(Data);
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DorveRixStandIn.exe");
			// The data path is quoted so a temporary path with spaces stays one argument.
			string args = string.Format("--port {0} --data \"{1}\" --postprocess-delay -1", port, Data);
			// Under Mono the executable is not started directly: the mono runtime is launched with
			// the quoted exe path as its first argument, followed by the same arguments.
			bool mono = Type.GetType("Mono.Runtime") != null;
			// UseShellExecute must be false for RedirectStandardOutput to be allowed; the working
			// directory is the fixture root.
			_standIn = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args)
			{
				UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Root
			});
			// Built from the same port as the process arguments, so Send reaches the process just
			// started.
			ServiceAddress = "http://127.0.0.1:" + port + "/DorveRixServices.svc";
			var started = Task.Run(() => { string line; while ((line = _standIn.StandardOutput.ReadLine()) != null && !line.StartsWith("DorveRix stand-in at")) { } });
			// A 60 second limit; a failure here throws from the constructor, so every test of the
			// class fails.
			Assert.True(started.Wait(TimeSpan.FromSeconds(60)), "the DorveRix stand-in did not start");
			// Keeps reading the rest of the output in the background so the child never blocks on
			// a full pipe buffer.
			Task.Run(() => _standIn.StandardOutput.ReadToEnd());
		}

		/// <summary>The stand-in answers events of this interface with the response given.</summary>
		public Response Keep(SdkInterfaces sdkInterface, DataSetObject data, DataSetObject data2 = null, params string[] messages)
		{
			// The reply always reports success; data goes to the first user control, data2 to the
			// second, and each message becomes an Information status in the order given.
			var response = new Response { WcfStatus = WcfStatus.Success };
			response.UserControl1.ControlData = data;
			response.UserControl2.ControlData = data2;
			response.ResponseStatus.AddRange(messages.Select(m => new StatusData { MessageType = MessageType.Information, MessageData = m }));
			// The file name is the enum name, e.g. events/Export.xml for SdkInterfaces.Export, so
			// a later Keep for the same interface writes the same path and replaces the reply.
			Store.Write(Path.Combine(Data, "events", sdkInterface + ".xml"), response);
			return response;
		}

		/// <summary>A list of the accounting system: one element a record, its child elements the fields.</summary>
		public void Accounts(string list, params XElement[] records)
		{
			// The root element is named after the list and saved as e.g. accounting/Items.xml,
			// replacing any earlier file; with no records the list is empty, as the export test
			// uses.
			new XElement(list, records).Save(Path.Combine(Accounting, list + ".xml"));
		}

		/// <summary>A request sent to the local JSON service, as a client sends it.</summary>
		public Response Send(BaseEventArgs e)
		{
			// A new client per call, pointed at the fixture's address.
			var service = new TcIntegrationJsonService();
			service.SetServicePath(ServiceAddress);
			// The event user matches the session's UserName, so forwarded requests carry "user1",
			// as the scheduled import test asserts.
			e.RequestUser = "user1";
			return service.ProcessIntegrationRequest(new Request
			{
				SessionData = new SessionData { CustProfileId = 1, UserName = "user1" },
				ControlDates = new ControlDates(),
				EventData = e
			});
		}

		/// <summary>The companies of the user: company 1 with its plug-in and configuration, keeping the accounting data in this folder.</summary>
		public dsoTransactionList Companies(Action<droBspCompanys> settings = null)
		{
			var companies = new dsoTransactionList();
			// Company 1 with PartnerConfigID 5 below is the chain the tests rely on: the company
			// IDs row links partner C100 to company 1 and config 5, and config 5 has its own
			// FrameworkConfig.
			var company = new droBspCompanys { BspCompanyID = 1, CompanyName = "North", BSPName = "Books", PlugInHeader = "<PlugIn Name=\"Test\" />", FrameworkConfig = "<Parameters />" };
			// Runs before the row is added, so tests can set export, import or labeling folders on
			// it.
			settings?.Invoke(company);
			companies.BspCompanys.Add(company);
			companies.CompanysIDs.Add(new droCompanysIDs { CompanyIDs = "<_x0040_AccountTable EDIPartnerName=\"C100\" BspCompanyID=\"1\" PartnerConfigID=\"5\" />" });
			companies.FrameworkConfiguration.Add(new droFrameworkConfiguration { PartnerConfigID = 5, BspFormatID = 2, FormatConfigID = 8, FormatName = "Invoice", FrameworkConfig = "<Parameters Series=\"A\" />" });
			return companies;
		}

		/// <summary>The requests the Sdk sent to the stand-in since the last call, oldest first.</summary>
		public Request[] Received()
		{
			// Sorting by full path sets the order; all files are read before any is deleted, and
			// files arriving after GetFiles are left for the next call.
			string[] files = Directory.GetFiles(Path.Combine(Data, "received")).OrderBy(f => f).ToArray();
			Request[] requests = files.Select(Store.Read<Request>).ToArray();
			foreach (string f in files)
				File.Delete(f);
			return requests;
		}

		public void Dispose()
		{
			// Kill throws if the process already exited; that is ignored so the handle is still
			// disposed and the folder removed.
			try { _standIn.Kill(); } catch { }
			_standIn.Dispose();
			// Deletion can fail while files are still in use; the error is ignored.
			try { Directory.Delete(Root, true); } catch { }
		}
	}

	/// <summary>The Sdk tests share process-wide settings (environment, the service address): they run alone.</summary>
	[CollectionDefinition("Sdk", DisableParallelization = true)]
	public class SdkCollection { }

	/// <summary>
	/// Joins the non-parallel Sdk collection; IClassFixture gives all tests of this class one
	/// shared fixture and process.
	/// </summary>
	[Collection("Sdk")]
	public class SdkTests : IClassFixture<SdkFixture>
	{
		private readonly SdkFixture _f;

		public SdkTests(SdkFixture f)
		{
			_f = f;
		}

		/// <summary>
		/// The same plug-in answer serves all three sync interfaces; its Addresses setup format
		/// lists only AccountID and City.
		/// </summary>
		[Fact]
		public void Setup_lists_return_the_accounting_systems_addresses_items_and_partners()
		{
			var plugIns = new dsoFrameworkPlugIns();
			plugIns.FrameworkPlugIns.Add(new droFrameworkPlugIns { PartnerConfigID = 5, PlugInHeader = "<PlugIn Name=\"Test\" />", FrameworkConfig = "<Parameters />" });
			plugIns.SetupFormats.Add(new droSetupFormats { ListName = "Addresses", Format = "<Format><Field>AccountID</Field><Field>City</Field></Format>" });
			foreach (var kind in new[] { SdkInterfaces.AddressSync, SdkInterfaces.ItemSync, SdkInterfaces.PartnerSync })
				_f.Keep(kind, plugIns);
			_f.Accounts("Addresses",
				new XElement("Address", new XElement("AccountID", "C100"), new XElement("City", "Lyon"), new XElement("Name", "Main")),
				new XElement("Address", new XElement("AccountID", "C200"), new XElement("City", "Oslo"), new XElement("Name", "Depot")));
			_f.Accounts("Items", new XElement("Item", new XElement("ItemNumber", "I-1"), new XElement("Price", "2.50")));
			_f.Accounts("Partners", new XElement("Partner", new XElement("AccountID", "C100"), new XElement("Name", "Acme")));

			Response addresses = _f.Send(new AddressSyncEventArgs { SdkInterface = SdkInterfaces.GetAddresses, PartnerConfigID = 5 });
			Response items = _f.Send(new ItemSyncEventArgs { SdkInterface = SdkInterfaces.GetItems, PartnerConfigID = 5 });
			Response partners = _f.Send(new PartnerSyncEventArgs { SdkInterface = SdkInterfaces.GetPartnerNames, PartnerConfigID = 5 });

			// The address reply names its control, which the other two replies are not checked
			// for.
			Assert.Equal("TcSetupPartnersAddresses", addresses.UserControl1.ControlName);
			var rows = ((dsoAddressSync)addresses.UserControl1.ControlData).Addresses.Rows;
			// Name is not in the setup format, so it comes back empty: "C100/Lyon/Main" in the
			// file becomes "C100/Lyon/".
			Assert.Equal(new[] { "C100/Lyon/", "C200/Oslo/" }, rows.Select(r => r.AccountID + "/" + r.City + "/" + r.Name));
			// The text "2.50" from the Items list arrives as the decimal 2.50.
			Assert.Equal(2.50m, ((dsoItemSync)items.UserControl1.ControlData).Items.Rows.Single().Price);
			Assert.Equal("Acme", ((dsoFrameworkPartners)partners.UserControl1.ControlData).Partners.Rows.Single().Name);
		}

		/// <summary>
		/// Builds one accounting transaction record with key, type, account and date fields, in the
		/// shape the Transactions list expects.
		/// </summary>
		private static XElement Txn(string key, string type, string account, string date)
		{
			return new XElement("Transaction", new XElement("TransactionKey", key), new XElement("TransactionType", type),
				new XElement("AccountID", account), new XElement("Date", date));
		}

		/// <summary>
		/// Only INV-1 has a platform key (TransactionID 77), so INV-1 is reported Processed and
		/// INV-2, absent from the keys, is New.
		/// </summary>
		[Fact]
		public void Transaction_list_marks_the_transactions_the_platform_knows()
		{
			_f.Keep(SdkInterfaces.SdkTxnFormatMapper, _f.Companies());
			var keys = new dsoFrameworkKeys { TotalPages = 1 };
			keys.FrameworkKeys.Add(new droFrameworkKeys { FrameworkKey = "INV-1", TransactionID = 77 });
			_f.Keep(SdkInterfaces.EnterpriseFramework, keys);
			var partners = new dsoFrameworkEdiPartners();
			partners.BspCompanyEdiPartners.Add(new dsoFrameworkEdiPartners.droBspCompanyEdiPartners { EDIPartnerName = "C100", PartnerConfigID = 5 });
			_f.Keep(SdkInterfaces.EdiPartner, partners);
			_f.Accounts("Transactions", Txn("INV-1", "Invoice", "C100", "2026-12-01"), Txn("INV-2", "Invoice", "C100", "2026-12-02"));

			Response response = _f.Send(new TxnFrameworkEventArgs { SdkInterface = SdkInterfaces.Transaction, BspCompanyID = 1 });

			var rows = ((dsoFrameworkTransactions)response.UserControl1.ControlData).Transactions.Rows;
			Assert.Equal(new[] { "INV-1 Processed", "INV-2 New" }, rows.Select(r => r.TransactionKey + " " + r.TransactionStatus));
			// With TotalPages 1 the service asks the platform for page 1 of the keys.
			Assert.Contains(_f.Received(), r => r.EventData.SdkInterface == SdkInterfaces.EnterpriseFramework && ((TxnFrameworkEventArgs)r.EventData).PageNumber == 1);
		}

		/// <summary>
		/// Schedule event 9 points at search 3 for company 1; the search filters AccountID C200, so
		/// SO-1 and SO-2 are chosen and SO-3 of C100 is not.
		/// </summary>
		[Fact]
		public void Scheduled_framework_import_sends_each_batch_then_finalizes_and_cleans_up()
		{
			var schedule = new dsoScheduler();
			schedule.ScheduledEvents.Add(new droScheduledEvents { EventId = 9, EventSettings = "<EventSettings><ImportSettings SearchId=\"3\" BspCompanyId=\"1\" /></EventSettings>" });
			_f.Keep(SdkInterfaces.DataGetDataScheduler, schedule);
			_f.Keep(SdkInterfaces.SdkTxnFormatMapper, _f.Companies());
			_f.Keep(SdkInterfaces.Dranono, _f.Companies());
			var search = new dsoFrameworkTransactions();
			search.SearchData.Add(new droSearchData { ImportProcessingMode = (int)ImportProcessingMode.All, SearchValues = "<Parameters><AccountID>C200</AccountID></Parameters>" });
			// Import batching is on with a batch size of 1, so each chosen transaction goes in its
			// own GetData call.
			search.BspCompany.Add(new droBspCompany { FrameworkConfig = "<Parameters><Parameter Name=\"Batching.ImportFlag\">true</Parameter><Parameter Name=\"Batching.Import\">1</Parameter></Parameters>" });
			_f.Keep(SdkInterfaces.SdkTcFrameworkTxnListFilter, search);
			_f.Keep(SdkInterfaces.EnterpriseFramework, new dsoFrameworkKeys { TotalPages = 1 });
			_f.Keep(SdkInterfaces.EdiPartner, new dsoFrameworkEdiPartners());
			var imported = new dsoImportData();
			imported.SysIntActLogId.Add(new droSysIntActLogId { SysIntActLogId = 41 });
			// Every ProcessFrameworkImport call gets this reply with one log id and one message.
			_f.Keep(SdkInterfaces.ProcessFrameworkImport, imported, null, "1 transaction(s) successfully imported.");
			_f.Accounts("Transactions", Txn("SO-1", "Order", "C200", "2026-12-01"), Txn("SO-2", "Order", "C200", "2026-12-02"), Txn("SO-3", "Order", "C100", "2026-12-02"));
			// Drops requests left from earlier tests so only this request's traffic is checked.
			_f.Received();

			Response response = _f.Send(new TxnFrameworkEventArgs { SdkInterface = SdkInterfaces.ProcessFrameworkImport, EventID = 9, ImportProcessingMode = ImportProcessingMode.All });

			Assert.Equal(WcfStatus.Success, response.WcfStatus);
			Request[] received = _f.Received();
			BaseEventArgs filter = received.Single(r => r.EventData.SdkInterface == SdkInterfaces.SdkTcFrameworkTxnListFilter).EventData;
			// Tuple equality checks the event id and user of the forwarded filter request
			// together.
			Assert.Equal((9, "user1"), (filter.EventID, filter.RequestUser));
			var phases = received.Select(r => r.EventData).OfType<TxnFrameworkEventArgs>().Where(e => e.SdkInterface == SdkInterfaces.ProcessFrameworkImport).ToList();
			// Two single-transaction GetData batches, then one Finalize and one CleanUp call.
			Assert.Equal(new[] { FrameworkImportPhase.GetData, FrameworkImportPhase.GetData, FrameworkImportPhase.Finalize, FrameworkImportPhase.CleanUp }, phases.Select(e => e.ImportPhase).ToArray());
			Assert.Contains("SO-1", phases[0].TxnData.Single());
			Assert.Contains("SO-2", phases[1].TxnData.Single());
			// CleanUp carries the data of both imported transactions.
			Assert.Equal(2, phases[3].TxnData.Count);
			// Each of the four import calls returns one log id, and the reply holds all four.
			Assert.Equal(4, ((dsoImportData)response.UserControl1.ControlData).SysIntActLogId.Count);
		}

		/// <summary>The requests received until one matches (an async job runs after its reply), at most 60 s.</summary>
		private Request[] ReceivedUntil(Func<Request, bool> match)
		{
			// Received deletes what it reads, so the requests are gathered here across polls.
			var received = new System.Collections.Generic.List<Request>();
			var end = DateTime.UtcNow.AddSeconds(60);
			// Polls every 200 ms; after 60 s it returns what it has without failing, leaving the
			// caller's assertion to fail.
			while (!received.Any(match) && DateTime.UtcNow < end)
			{
				System.Threading.Thread.Sleep(200);
				received.AddRange(_f.Received());
			}
			return received.ToArray();
		}

		/// <summary>
		/// Send returns before the async job runs, so the test waits on the forwarded requests
		/// instead of the reply.
		/// </summary>
		[Fact]
		public void Async_local_batch_import_sends_the_batches_with_the_company_configuration()
		{
			var schedule = new dsoScheduler();
			schedule.ScheduledEvents.Add(new droScheduledEvents { EventId = 9, EventSettings = "<EventSettings><ImportSettings SearchId=\"3\" BspCompanyId=\"1\" /></EventSettings>" });
			_f.Keep(SdkInterfaces.DataGetDataScheduler, schedule);
			_f.Keep(SdkInterfaces.SdkTxnFormatMapper, _f.Companies());
			var search = new dsoFrameworkTransactions();
			search.SearchData.Add(new droSearchData { ImportProcessingMode = (int)ImportProcessingMode.BatchProcessingLocal, SearchValues = "<Parameters><AccountID>C200</AccountID></Parameters>" });
			// The company configuration the batch must carry, compared as text below.
			search.BspCompany.Add(new droBspCompany { FrameworkConfig = "<Parameters><Parameter Name=\"Company\">North</Parameter></Parameters>" });
			_f.Keep(SdkInterfaces.SdkTcFrameworkTxnListFilter, search);
			_f.Keep(SdkInterfaces.EnterpriseFramework, new dsoFrameworkKeys { TotalPages = 1 });
			_f.Keep(SdkInterfaces.EdiPartner, new dsoFrameworkEdiPartners());
			// Null-data replies for the archive and composite calls, so those calls of the job get
			// an answer.
			_f.Keep(SdkInterfaces.ARCHIVE_MGR, null);
			_f.Keep(SdkInterfaces.FRAMEWORK_COMPOSITE, null);
			_f.Accounts("Transactions", Txn("SO-1", "Order", "C200", "2026-12-01"), Txn("SO-3", "Order", "C100", "2026-12-02"));
			_f.Received();

			_f.Send(new TxnFrameworkEventArgs
			{
				SdkInterface = SdkInterfaces.FrameworkImportAsyncEvent, EventID = 9, IsAsyncEvent = true, AsyncEventName = "Import",
				RequestSequenceID = 0, ImportProcessingMode = ImportProcessingMode.BatchProcessingLocal
			});

			// Several composite requests can arrive; the last one is checked.
			var composite = (TxnFrameworkEventArgs)ReceivedUntil(r => r.EventData.SdkInterface == SdkInterfaces.FRAMEWORK_COMPOSITE)
				.Last(r => r.EventData.SdkInterface == SdkInterfaces.FRAMEWORK_COMPOSITE).EventData;
			var batch = composite.AsyncFrameworkImportEvents.Single();
			Assert.Equal(SdkInterfaces.CONNECTOR_READINBOUND, batch.SdkInterface);
			// Only SO-1 passes the C200 filter, so the single batch holds one transaction.
			Assert.Equal(new[] { "SO-1" }, batch.TxnID);
			Assert.Contains("SO-1", batch.TxnData.Single());
			Assert.Equal("<Parameters><Parameter Name=\"Company\">North</Parameter></Parameters>", batch.ParametersAsString);
		}

		[Fact]
		public void Export_writes_flat_files_and_accounting_transactions_then_updates_their_status()
		{
			string exportDir = Path.Combine(_f.Root, "export");
			// FlatFileFormats 1 makes flat-file rows go to exportDir.
			_f.Keep(SdkInterfaces.TxnFormatConfiguration, _f.Companies(c => { c.FlatFileFormats = 1; c.ExportFileNetworkPath = exportDir; }));
			var export = new dsoExportData();
			// F1 is a flat file written as orders.csv; F2 has IntegrationType 1 and goes to the
			// accounting Transactions list.
			export.ExportData.Add(new droExportData { FileGuid = "F1", BspCompanyID = 1, MainData = "H;1\nD;\u00e9t\u00e9", ExportFileName = "orders", ExportFileExt = "csv" });
			export.ExportData.Add(new droExportData { FileGuid = "F2", BspCompanyID = 1, IntegrationType = 1, FrameworkConfig = "<Parameters />",
				MainData = "<Transactions><Transaction><TransactionType>Invoice</TransactionType><AccountID>C100</AccountID></Transaction></Transactions>" });
			_f.Keep(SdkInterfaces.Export, export);
			var counter = new BrateVex.Pub.Common.DataObjects.dsoPartnerCounters.dsoPartnerCountersData();
			// The counter value 5001 becomes the TransactionID of the transaction written to the
			// accounting list.
			counter.PartnerCounters.Add(new BrateVex.Pub.Common.DataObjects.dsoPartnerCounters.droPartnerCounters { CounterValue = "5001" });
			_f.Keep(SdkInterfaces.PartnerCounters, counter);
			_f.Keep(SdkInterfaces.TxnFormatConfigUpdate, null);
			_f.Keep(SdkInterfaces.TxnEvents, null, null, "Export finished.");
			// Empties the Transactions list so the single written record can be found.
			_f.Accounts("Transactions");
			_f.Received();

			Response response = _f.Send(new TxnEventArgs { SdkInterface = SdkInterfaces.Export, FolderID = 4, TxnCount = 2 });

			Assert.Equal(WcfStatus.Success, response.WcfStatus);
			Assert.Equal("Export finished.", response.ResponseStatus.Last().MessageData);
			byte[] file = File.ReadAllBytes(Path.Combine(exportDir, "orders.csv"));
			// The file starts with the UTF-8 byte order mark EF BB BF, then the text with its
			// accented characters.
			Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, file.Take(3).ToArray());
			Assert.Equal("H;1\nD;\u00e9t\u00e9", System.Text.Encoding.UTF8.GetString(file, 3, file.Length - 3));
			XElement written = XElement.Load(Path.Combine(_f.Accounting, "Transactions.xml")).Elements().Single();
			Assert.Equal("5001", (string)written.Element("TransactionID"));
			var update = (TxnEventArgs)_f.Received().Single(r => r.EventData is TxnEventArgs t && t.TxnEvt == TxnEvent.ExportStatusUpdate).EventData;
			// Distinct since a file may have more than one status row; both files are reported, in
			// order.
			Assert.Equal(new[] { "F1", "F2" }, update.StatusData.Select(d => d.FileGuid).Distinct().ToArray());
			// Config 5 comes from the FrameworkConfiguration row of Companies.
			Assert.Equal(5, update.PartnerFrameworkConfigs.Single().PartnerConfigID);
		}

		[Fact]
		public void Ship_export_clears_the_old_files_and_writes_the_shipping_files()
		{
			string shipDir = Path.Combine(_f.Root, "ship");
			Directory.CreateDirectory(shipDir);
			// A file already in the shipping folder, with the same asn extension the company's
			// integration format declares.
			File.WriteAllText(Path.Combine(shipDir, "old.asn"), "old");
			var companies = _f.Companies(c => { c.FlatFileFormats = 1; c.ShippingExportNetworkPath = shipDir; });
			companies.IntegrationFormats.Add(new droIntegrationFormats { FlatFile = true, NameExtension = "asn" });
			_f.Keep(SdkInterfaces.TransactionList, companies);
			var export = new dsoExportData();
			export.ExportData.Add(new droExportData { FileGuid = "S1", BspCompanyID = 1, MainData = "ASN;1", ExportFileName = "asn001", ExportFileExt = "asn" });
			_f.Keep(SdkInterfaces.ShipExport, export);
			_f.Keep(SdkInterfaces.TxnFormatConfigUpdate, null);
			_f.Keep(SdkInterfaces.TxnEvents, null);
			_f.Received();

			var request = new TxnEventArgs { SdkInterface = SdkInterfaces.ShipExport, FolderID = 2 };
			request.ExportCompanyIDs.Add(1);
			Response response = _f.Send(request);

			Assert.Equal(WcfStatus.Success, response.WcfStatus);
			// Only the new file remains, so old.asn was removed before writing.
			Assert.Equal(new[] { "asn001.asn" }, Directory.GetFiles(shipDir).Select(Path.GetFileName).ToArray());
			Assert.Equal("ASN;1", File.ReadAllText(Path.Combine(shipDir, "asn001.asn")));
			// The status update names just the one exported file.
			Assert.Contains(_f.Received(), r => r.EventData is TxnEventArgs t && t.TxnEvt == TxnEvent.ExportStatusUpdate && t.StatusData.Single().FileGuid == "S1");
		}

		[Fact]
		public void Flat_file_import_sends_each_file_archives_it_and_adds_up_the_counts()
		{
			string inDir = Path.Combine(_f.Root, "in");
			Directory.CreateDirectory(inDir);
			// Ten lines per file, b.txt in UTF-16 and a.txt in UTF-8, so both encodings are read.
			foreach (string name in new[] { "a.txt", "b.txt" })
				File.WriteAllLines(Path.Combine(inDir, name), Enumerable.Range(1, 10).Select(i => name + ";" + i), name == "b.txt" ? System.Text.Encoding.Unicode : System.Text.Encoding.UTF8);
			// Batch size 5 splits each ten-line file into two sends.
			_f.Keep(SdkInterfaces.TransactionList, _f.Companies(c => { c.ImportFileSelection = 1; c.ImportFileLocalPath = inDir; c.ImportFlatFileBatchingEnabled = true; c.ImportFlatFileBatchSize = 5; }));
			// Each Import send reports five transactions; four sends add up to the 20 asserted.
			_f.Keep(SdkInterfaces.Import, new dsoImportData(), null, "5 transaction(s) successfully imported.");
			_f.Keep(SdkInterfaces.TxnEvents, null);
			_f.Received();

			Response response = _f.Send(new TxnEventArgs { SdkInterface = SdkInterfaces.Import, BspCompanyID = 1, FolderID = 3 });

			Assert.Equal("20 transaction(s) successfully imported.", response.ResponseStatus.Single(m => m.MessageData.Contains("imported")).MessageData);
			// Imported files are moved out of the folder into a sibling folder named with
			// "_Archive".
			Assert.Empty(Directory.GetFiles(inDir));
			Assert.Equal(2, Directory.GetFiles(inDir + "_Archive").Length);
			var sent = _f.Received().Where(r => r.EventData.SdkInterface == SdkInterfaces.Import).Select(r => (TxnEventArgs)r.EventData).ToList();
			// Sorted because the order of the sends is not asserted.
			Assert.Equal(new[] { "a.txt", "a.txt", "b.txt", "b.txt" }, sent.Select(e => e.FileName).OrderBy(n => n).ToArray());
			Assert.Contains("a.txt;10", sent.Last(e => e.FileName == "a.txt").FileData);
		}

		[Fact]
		public void Label_export_saves_the_templates_and_labels_and_starts_the_labeling_utility()
		{
			string labeler = Path.Combine(_f.Root, "labeler"), templates = Path.Combine(_f.Root, "templates"), labels = Path.Combine(_f.Root, "labels");
			Directory.CreateDirectory(labeler);
			string utility = Path.Combine(labeler, "print.sh");
			// The utility is a shell script that copies its first argument to the same path plus
			// ".printed", so the test can see which file it was given.
			File.WriteAllText(utility, "#!/bin/sh\ncp \"$1\" \"$1.printed\"\n");
			// chmod makes the script executable; the test needs a Unix-like system.
			Process.Start("chmod", "+x \"" + utility + "\"").WaitForExit();
			// The INI file next to the utility sets TemplatePath, where the templates must be
			// saved.
			File.WriteAllText(Path.Combine(labeler, "TrcLabelingUtility.ini"), "[Labeling]\nTemplatePath=" + templates + "\n");
			_f.Keep(SdkInterfaces.TransactionList, _f.Companies(c => { c.LabelingLaunchPath = utility; c.LabelingExportNetworkPath = labels; }));
			var data = new dsoLabelData();
			data.LabelData.Add(new droLabelData { BspCompanyID = 1, LabelFileName = "carton1.lbl", LabelData = "SSCC;00012345" });
			var templateData = new dsoLabelTemplates();
			templateData.LabelTemplates.Add(new droLabelTemplates { BspCompanyID = 1, TemplateName = "ucc128.tpl", TemplateData = "TEMPLATE" });
			_f.Keep(SdkInterfaces.LabelExport, data, templateData);

			// The first user control carries the labels and the second the templates, as Keep
			// stored them.
			Response response = _f.Send(new LabelEventArgs { SdkInterface = SdkInterfaces.LabelExport });

			Assert.Equal(WcfStatus.Success, response.WcfStatus);
			Assert.Equal("TEMPLATE", File.ReadAllText(Path.Combine(templates, "ucc128.tpl")));
			string printed = Path.Combine(labels, "carton1.lbl.printed");
			// Polls up to 100 times at 100 ms, about 10 s, because the utility runs apart from the
			// reply.
			for (int i = 0; i < 100 && !File.Exists(printed); i++)
				System.Threading.Thread.Sleep(100);
			Assert.Equal("SSCC;00012345", File.ReadAllText(printed));
		}

		/// <summary>
		/// Checks that several job interfaces pass the canned data through unchanged.
		/// </summary>
		[Fact]
		public void Jobs_of_the_service_return_its_data_and_the_connection_test_opens_the_company()
		{
			var schedule = new dsoScheduler();
			schedule.ScheduledEvents.Add(new droScheduledEvents { EventId = 12 });
			_f.Keep(SdkInterfaces.GetSchedulerEvents, schedule);
			var details = new dsoSystemIntActGetDetails();
			details.SystemActivityDetails.Add(new droSystemActivityDetails { AltDocID = "PO-7" });
			_f.Keep(SdkInterfaces.GetDownloadData, details);
			_f.Keep(SdkInterfaces.SendTransactions, null, null, "3 transaction(s) sent.");
			_f.Keep(SdkInterfaces.ShipmentRegistration, new BrateVex.Pub.Common.DataObjects.dsoReportData.dsoReportData());
			_f.Keep(SdkInterfaces.AsyncFulfillmentExport, null);
			_f.Keep(SdkInterfaces.TransactionList, _f.Companies());
			_f.Received();

			Assert.Equal(12, ((dsoScheduler)_f.Send(new SchedulerEventArgs { SdkInterface = SdkInterfaces.GetSchedulerEvents }).UserControl1.ControlData).ScheduledEvents.Rows.Single().EventId);
			Assert.Equal("PO-7", ((dsoSystemIntActGetDetails)_f.Send(new SysActivityEventArgs { SdkInterface = SdkInterfaces.GetDownloadData }).UserControl1.ControlData).SystemActivityDetails.Rows.Single().AltDocID);
			Assert.Equal("3 transaction(s) sent.", _f.Send(new TxnEventArgs { SdkInterface = SdkInterfaces.SendTransactions }).ResponseStatus.Single().MessageData);
			Assert.IsType<BrateVex.Pub.Common.DataObjects.dsoReportData.dsoReportData>(_f.Send(new ReportEventArgs { SdkInterface = SdkInterfaces.ShipmentRegistration }).UserControl1.ControlData);
			_f.Send(new TxnEventArgs { SdkInterface = SdkInterfaces.AsyncFulfillmentExport, IsAsyncEvent = true, RequestSequenceID = 0, AsyncEventName = "Fulfill" });
			// The async fulfillment request is forwarded with IsAsyncEvent still set.
			Assert.Contains(ReceivedUntil(r => r.EventData.SdkInterface == SdkInterfaces.AsyncFulfillmentExport), r => r.EventData.SdkInterface == SdkInterfaces.AsyncFulfillmentExport && r.EventData.IsAsyncEvent);

			// This test keeps no reply for TestConn; the result comes from opening company 1 from
			// the TransactionList answer.
			Response connection = _f.Send(new TxnEventArgs { SdkInterface = SdkInterfaces.TestConn, BspCompanyID = 1 });
			Assert.Equal(WcfStatus.Success, connection.WcfStatus);
			Assert.Equal(MessageType.Success, connection.ResponseStatus.Single().MessageType);
		}

		[Fact]
		public void Ship_export_for_a_company_without_an_export_folder_fails_with_the_message()
		{
			// An empty ShippingExportNetworkPath counts as no export folder.
			_f.Keep(SdkInterfaces.TransactionList, _f.Companies(c => { c.FlatFileFormats = 1; c.ShippingExportNetworkPath = ""; }));
			_f.Keep(SdkInterfaces.ShipExport, new dsoExportData());
			_f.Received();

			var request = new TxnEventArgs { SdkInterface = SdkInterfaces.ShipExport, FolderID = 2 };
			request.ExportCompanyIDs.Add(1);
			Response response = _f.Send(request);

			Assert.Equal(WcfStatus.Failure, response.WcfStatus);
			// The message names the company by CompanyName and BSPName.
			Assert.Equal("Export directory has not been defined for company North / Books", response.ResponseStatus.Single().MessageData);
			// The failure comes before any ShipExport request is forwarded.
			Assert.DoesNotContain(_f.Received(), r => r.EventData.SdkInterface == SdkInterfaces.ShipExport);

			// A second row of the company without a folder, after one with a folder, gets the same message.
			var companies = _f.Companies(c => { c.FlatFileFormats = 1; c.ShippingExportNetworkPath = Path.Combine(_f.Root, "ship2"); });
			// Same company id as the first row, which has a folder; the check still fails on this
			// second row.
			companies.BspCompanys.Add(new droBspCompanys { BspCompanyID = 1, CompanyName = "North", BSPName = "Books", FlatFileFormats = 1, ShippingExportNetworkPath = "" });
			_f.Keep(SdkInterfaces.TransactionList, companies);
			response = _f.Send(request);

			Assert.Equal(WcfStatus.Failure, response.WcfStatus);
			Assert.Equal("Export directory has not been defined for company North / Books", response.ResponseStatus.Single().MessageData);
		}
	}
}
