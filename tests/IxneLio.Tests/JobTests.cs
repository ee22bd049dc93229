using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxneLio.Host;
using IxneLio.Interfaces;
using IxneLio.Pages;
using IxneLio.Pages.Popup;
using Xunit;

namespace IxneLio.Tests
{
	// One short test a job of JOBS.md, through the app's pages as the host joins them.
	public class JobTests : AppTest
	{
		/// <summary>
		/// Stands in for the address book; returns the same number typed by hand in the Android
		/// transfer test, so both routes reach one receiver.
		/// </summary>
		class PhoneBook : IMobileContact
		{
			public Task<string> ChooseContact() => Task.FromResult("+39 333 987 6543");
		}

		[Fact]
		public void Start_ShowsLoginWithoutUser_AndHomeTabsForSavedUser()
		{
			// With no saved user the app opens on Login; LoggedIn saves one, so the second Start
			// goes straight to the ticket tabs.
			Assert.IsType<Login>(Phone.Start().TopPage);
			LoggedIn();
			var phone = Phone.Start();
			Assert.IsType<TicketList>(phone.TopPage);
			Assert.Contains("Tab: [1 Ticket]  2 Profilo", phone.Screen);
		}

		[Fact]
		public void Login_WithNumberAndPassword_OpensHome()
		{
			var phone = LoggedIn();
			Assert.IsType<TicketList>(phone.TopPage);
			Assert.Contains("Mario", Setting("CurrentApplicationUser"));
		}

		[Fact]
		public void Register_WithSmsCode_SignsInNewAccount()
		{
			var phone = Phone.Start();
			phone.Tap("REGISTRATI");
			phone.Type("phoneNumberEntry", "3205550101");
			phone.Tap("tokenRequestButton");
			// Sms reads the code the server sent to this number, so it is only valid after
			// tokenRequestButton.
			phone.Type("tokenEntry", Sms("3205550101"));
			phone.Tap("tokenValidateButton");
			Assert.IsType<TicketList>(phone.TopPage);
			Assert.Contains("(lista vuota)", phone.Screen);
		}

		[Fact]
		public void TicketList_FillsBothTabs_AndRefreshes()
		{
			var phone = LoggedIn();
			Assert.Contains("Aida", phone.Screen);
			Assert.DoesNotContain("La Traviata", phone.Screen);
			// The start tab lists only valid tickets; expired ones appear only under "scaduti".
			phone.Tap("scaduti");
			Assert.Contains("La Traviata", phone.Screen);
			Assert.DoesNotContain("Aida", phone.Screen);
			phone.Tap("validi");
			// The transfer happens on the server after the list has loaded, so it shows only after
			// a refresh has settled.
			Transfer(Giulia, 1007, Mario);
			phone.Execute("refresh");
			phone.Settle();
			Assert.Contains("Roma Summer Fest", phone.Render());
		}

		[Fact]
		public void DeviceToken_IsSentWithUpdateUser_AndSaved()
		{
			LoggedIn();
			// At login the host's device token goes to the server through updateUser and into the
			// saved user as well.
			Assert.Equal("ixnelio-host-device-token-0001", User(Mario).GetProperty("DeviceAddress").GetString());
			Assert.Contains("\"DeviceAddress\":\"ixnelio-host-device-token-0001\"", Setting("CurrentApplicationUser"));
		}

		[Fact]
		public void PushNotification_NewTicket_OffersItsDetail()
		{
			var phone = LoggedIn();
			Transfer(Giulia, 1007, Mario);
			// Simulates a push for the ticket just transferred; the alert leads to that ticket's
			// detail with its accept button.
			phone.Execute("notify");
			phone.Settle();
			AssertAlert(phone, "Stai ricevendo il biglietto Roma Summer Fest.");
			Assert.IsType<DetailTicketActive>(phone.TopPage);
			Assert.Contains("(Accetta)", phone.Render());
		}

		[Fact]
		public void Detail_OfActiveTicket_ShowsQrAndTransfer()
		{
			var phone = LoggedIn();
			phone.Tap("Leonardo");
			Assert.IsType<DetailTicketActive>(phone.TopPage);
			// The block character is how the QR is drawn on screen.
			Assert.Contains("█", phone.Screen);
			Assert.Contains("(Trasferisci biglietto)", phone.Screen);
		}

		[Fact]
		public void Detail_OpensQrMapGallerySeatMapPriceAndFiscal()
		{
			var phone = LoggedIn();
			phone.Tap("Aida");
			phone.Tap("QR");
			Assert.IsType<TicketQRCode>(phone.TopPage);
			phone.Tap("backButton");
			phone.Tap("Piazza Bra");
			Assert.Contains("Mappa: centro 45.43900, 10.99420", phone.Screen);
			Assert.Contains("Pin: Aida - Piazza Bra 1, 37121 Verona", phone.Screen);
			phone.Tap("backButton");
			phone.Tap("ticket1001.jpg");
			Assert.IsType<TicketGallery>(phone.TopPage);
			phone.Tap("backButton");
			phone.Tap("Mappa posti");
			Assert.Contains("seatmap1001.png", phone.Screen);
			phone.Tap("backButton");
			phone.Tap("Informazioni prezzo");
			Assert.IsType<InfoPrice>(phone.TopPage);
			Assert.Contains("€172,50", phone.Screen);
			phone.Execute("back");
			phone.Tap("Informazioni fiscali");
			Assert.IsType<InfoFiscali>(phone.TopPage);
			Assert.Contains("00000000063FA2C1", phone.Screen);
		}

		[Fact]
		public void Transfer_FromAndroidPopup_PutsTicketInTransfer()
		{
			var phone = LoggedIn();
			phone.Tap("Leonardo");
			phone.Tap("transfertButton");
			Assert.IsType<TransfertPopup>(phone.TopPage);
			phone.Type("telephoneEntry", "+39 333 987 6543");
			phone.Tap("transfertButton");
			AssertAlert(phone, "In attesa di accettazione da parte del destinatario");
			Assert.IsType<TicketList>(phone.TopPage);
			// Statuses asserted in these tests: 1 own, 3 sent and awaiting, 6 received and
			// pending, 0 receiver copy after recall, 4 sender after accept, 5 receiver after
			// refuse.
			Assert.Equal(3, TransferStatus(Mario, 1002));
			phone.Tap("Leonardo");
			Assert.Contains("(Non desidero trasferire questo biglietto)", phone.Screen);
		}

		[Fact]
		public void Transfer_FromIosPage_WithPhoneBookContact()
		{
			var phone = LoggedIn(Mario, true, new PhoneBook());
			phone.Tap("Leonardo");
			phone.Tap("transfertButton");
			Assert.IsType<TransfertPopupIos>(phone.TopPage);
			phone.Tap("contactsButton");
			phone.Tap("transfertButton");
			AssertAlert(phone, "In attesa di accettazione da parte del destinatario");
			// Unlike the Android popup, the iOS flow returns to the detail page, not the list.
			Assert.IsType<DetailTicketActive>(phone.TopPage);
			Assert.Equal(6, TransferStatus(Giulia, 1010));
		}

		[Fact]
		public void Recall_CancelsTheTransfer()
		{
			// Transfer returns the receiver's ticket id; ticket 1002 is already in transfer, so
			// the same button now offers a recall.
			var received = Transfer(Mario, 1002, Giulia);
			var phone = LoggedIn();
			phone.Tap("Leonardo");
			phone.Tap("transfertButton");
			// First the confirmation, then the result.
			AssertAlert(phone, "Vuoi annullare il trasferimento");
			AssertAlert(phone, "Trasferimento annullato");
			Assert.Equal(1, TransferStatus(Mario, 1002));
			Assert.Equal(0, TransferStatus(Giulia, received));
		}

		[Fact]
		public void Accept_ReceivedTicket_BecomesOwn()
		{
			var received = Transfer(Giulia, 1007, Mario);
			var phone = LoggedIn();
			phone.Tap("Roma Summer Fest");
			phone.Tap("Accetta");
			AssertAlert(phone, "Vuoi un biglietto");
			AssertAlert(phone, "Hai accettato il biglietto");
			Assert.Equal(1, TransferStatus(Mario, received));
			Assert.Equal(4, TransferStatus(Giulia, 1007));
		}

		[Fact]
		public void Refuse_ReceivedTicket_GoesBackToSender()
		{
			var received = Transfer(Giulia, 1007, Mario);
			var phone = LoggedIn();
			phone.Tap("Roma Summer Fest");
			phone.Tap("Rifiuta");
			AssertAlert(phone, "Vuoi rifiutare il biglietto?");
			AssertAlert(phone, "Biglietto rifiutato");
			Assert.Equal(5, TransferStatus(Mario, received));
			Assert.Equal(1, TransferStatus(Giulia, 1007));
		}

		[Fact]
		public void Profile_Update_SendsAndSavesTheFields()
		{
			var phone = LoggedIn();
			phone.Execute("tab 2");
			Assert.Contains("mario.rossi@example.it", phone.Render());
			phone.Type("emailEntry", "mario@nuovo.it");
			phone.Type("nameEntry", "Marione");
			phone.Type("lastnameEntry", "Rossetti");
			phone.Type("countryEntry", "Svizzera");
			phone.Type("addressEntry", "Via Nuova 1");
			phone.Tap("Aggiorna");
			AssertAlert(phone, "Aggiornamento effettuato");
			var user = User(Mario);
			Assert.Equal("mario@nuovo.it Marione Rossetti Svizzera Via Nuova 1", string.Join(" ", new[] { "Email", "Name", "LastName", "Country", "Address" }.Select(k => user.GetProperty(k).GetString())));
			Assert.Contains("\"Address\":\"Via Nuova 1\"", Setting("CurrentApplicationUser"));
		}

		[Fact]
		public void EditPassword_ChangesIt_ForTheNextLogin()
		{
			var phone = LoggedIn();
			phone.Execute("tab 2");
			phone.Tap("Modifica password");
			phone.Type("oldPassword", "mario1");
			phone.Type("newPassword", "nuova1");
			phone.Type("newPassword2", "nuova1");
			phone.Tap("Aggiorna");
			AssertAlert(phone, "Password aggiornata");
			// Without clearing the saved user, Start would skip Login.
			Plugin.Settings.CrossSettings.Current.Clear();
			phone = Phone.Start();
			phone.Type("phoneNumberEntry", Mario);
			phone.Type("passwordEntry", "nuova1");
			phone.Tap("ACCEDI");
			Assert.IsType<TicketList>(phone.TopPage);
		}

		[Fact]
		public void Logout_ClearsDataAndDevice_BackToLogin()
		{
			var phone = LoggedIn();
			phone.Execute("tab 2");
			phone.Tap("Log out");
			AssertAlert(phone, "Vuoi effettuare il log out?");
			Assert.IsType<Login>(phone.TopPage);
			Assert.Null(Setting("CurrentApplicationUser"));
			// Logout blanks the device address on the server, not just locally.
			Assert.Equal("", User(Mario).GetProperty("DeviceAddress").GetString());
		}

		[Fact]
		public void BackButton_GoesBack_AndTwiceClosesFromHome()
		{
			var screen = new StringWriter();
			var phone = LoggedIn(output: screen);
			phone.Tap("Aida");
			// Execute returns true while the app handles back; the first back on home only shows
			// the toast, the second returns false and closes.
			Assert.True(phone.Execute("back"));
			phone.Settle();
			Assert.IsType<TicketList>(phone.TopPage);
			Assert.True(phone.Execute("back"));
			Assert.False(phone.Execute("back"));
			Assert.True(phone.Closed);
			Assert.Contains("Toast: Premi ancora per chiudere", screen.ToString());
		}
	}
}
