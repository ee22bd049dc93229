using System.IO;
using IxneLio.Host;
using IxneLio.Pages;
using Xunit;

namespace IxneLio.Tests
{
	// The rules, branches and error paths that the jobs rest on.
	public class RuleTests : AppTest
	{
		[Fact]
		public void Login_ChecksNumberPasswordAndServer()
		{
			var phone = Phone.Start();
			phone.Type("phoneNumberEntry", "33a");
			phone.Tap("ACCEDI");
			// Checks run in order: number format, password length, credentials, then connection.
			AssertAlert(phone, "Il numero di telefono inserito non è valido");
			phone.Type("phoneNumberEntry", Mario);
			phone.Tap("ACCEDI");
			AssertAlert(phone, "La password deve avere un minimo di 6 caratteri");
			phone.Type("passwordEntry", "sbagliata");
			phone.Tap("ACCEDI");
			AssertAlert(phone, "Numero di telefono o password errati");
			// With the server down the error is a connection problem and the page stays on Login.
			StopServer();
			phone.Type("passwordEntry", "mario1");
			phone.Tap("ACCEDI");
			AssertAlert(phone, "problema di connessione");
			Assert.IsType<Login>(phone.TopPage);
		}

		[Fact]
		public void Login_BackTwiceWithinTwoSeconds_ClosesTheApp()
		{
			var screen = new StringWriter();
			// Both backs come with no wait between them, so they fall within the two-second
			// window.
			var phone = Phone.Start(false, screen);
			Assert.True(phone.Execute("back"));
			Assert.Contains("Toast: Premi ancora indietro", screen.ToString());
			Assert.False(phone.Execute("back"));
		}

		[Fact]
		public void Register_ChecksNumberCodeAndWrongCode()
		{
			var phone = Phone.Start();
			phone.Tap("REGISTRATI");
			phone.Type("phoneNumberEntry", "abc");
			phone.Tap("tokenRequestButton");
			AssertAlert(phone, "non è valido");
			phone.Type("phoneNumberEntry", "3205550101");
			phone.Tap("tokenRequestButton");
			phone.Tap("tokenValidateButton");
			AssertAlert(phone, "Il token è di 6 caratteri");
			// Picks a code that surely differs from the one sent.
			phone.Type("tokenEntry", Sms("3205550101") == "000000" ? "111111" : "000000");
			phone.Tap("tokenValidateButton");
			AssertAlert(phone, "problema in fase di conferma del numero");
			Assert.IsType<Register>(phone.TopPage);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void Transfer_ChecksNumberAndUnknownReceiver(bool ios)
		{
			var phone = LoggedIn(Mario, ios);
			phone.Tap("Leonardo");
			phone.Tap("transfertButton");
			// Cancelling the contact picker leaves the number empty, so it fails the same format
			// check on both platforms.
			phone.Tap("contactsButton");
			phone.Execute("cancel");
			phone.Settle();
			phone.Tap("transfertButton");
			AssertAlert(phone, "non è valido");
			phone.Type("telephoneEntry", "+39 12");
			phone.Tap("transfertButton");
			AssertAlert(phone, "non è valido");
			// A well-formed number with no account fails on the server, and the ticket keeps
			// status 1.
			phone.Type("telephoneEntry", "3000000000");
			phone.Tap("transfertButton");
			AssertAlert(phone, "Errore durante l'aggiornamento del biglietto");
			Assert.Equal(1, TransferStatus(Mario, 1002));
		}

		[Fact]
		public void EditPassword_ChecksEmptyWrongAndDifferent()
		{
			var phone = LoggedIn();
			phone.Execute("tab 2");
			phone.Tap("Modifica password");
			phone.Tap("Aggiorna");
			AssertAlert(phone, "Password obbligatoria.");
			phone.Type("oldPassword", "sbagliata");
			phone.Type("newPassword", "nuova1");
			phone.Type("newPassword2", "nuova2");
			phone.Tap("Aggiorna");
			// The current password is checked before the two new ones are compared.
			AssertAlert(phone, "La password attuale non corrisponde.");
			phone.Type("oldPassword", "mario1");
			phone.Tap("Aggiorna");
			AssertAlert(phone, "Le nuove password non sono corrispondenti.");
			// No failed attempt changes the stored password.
			Assert.Equal("mario1", User(Mario).GetProperty("Password").GetString());
		}

		[Fact]
		public void TicketList_Offline_ShowsCachedListsAndAlertOnce()
		{
			var phone = LoggedIn();
			StopServer();
			phone.Execute("refresh");
			phone.Settle();
			AssertAlert(phone, "Prova ad aprire i biglietti precedentemente scaricati.");
			Assert.Contains("Aida", phone.Screen);
			phone.Tap("scaduti");
			Assert.Contains("La Traviata", phone.Screen);
			phone.Execute("refresh");
			phone.Settle();
			// The offline alert shows on the first failed refresh only; later ones stay silent.
			Assert.Null(phone.Alert);
		}

		[Fact]
		public void ExpiredSession_IsRenewedWithSavedPassword()
		{
			var phone = LoggedIn();
			var token = Setting("WalletUserToken");
			StopServer();
			// A restarted server no longer knows the old token; the app logs in again with the
			// saved password, without an alert, and stores a new token.
			StartServer();
			Transfer(Giulia, 1007, Mario);
			phone.Execute("refresh");
			phone.Settle();
			Assert.Null(phone.Alert);
			Assert.Contains("Roma Summer Fest", phone.Render());
			Assert.NotEqual(token, Setting("WalletUserToken"));
		}

		[Fact]
		public void Profile_AnswersOfflineAndExpiredSession()
		{
			var phone = LoggedIn();
			phone.Execute("tab 2");
			StopServer();
			phone.Tap("Aggiorna");
			AssertAlert(phone, "Prova ad aprire i biglietti");
			StartServer();
			// Changing the password on the server makes the saved one useless for renewal, so the
			// app ends the session and returns to Login.
			Call(Mario, "PUT", "updateUser", new { PhoneNumber = Mario, Password = "cambiata" });
			phone.Tap("Aggiorna");
			AssertAlert(phone, "Sessione scaduta");
			Assert.IsType<Login>(phone.TopPage);
		}

		[Fact]
		public void Detail_ShowsPartsForEachTicketState()
		{
			Transfer(Mario, 1002, Giulia);
			Transfer(Giulia, 1007, Mario);
			var phone = LoggedIn();
			// Only the active ticket shows a QR; the sent, received and other tickets show the
			// listed button or none.
			foreach (var (ticket, qr, button) in new[] {
				("Aida", true, "(Trasferisci biglietto)"),
				("Leonardo", false, "(Non desidero trasferire questo biglietto)"),
				("Roma Summer Fest", false, "(Accetta)"),
				("Torino Jazz", false, null),
				("Inter - Milan", false, null),
				("La Traviata", false, null) })
			{
				if (ticket == "La Traviata") phone.Tap("scaduti");
				phone.Tap(ticket);
				Assert.Equal(qr, phone.Screen.Contains("█"));
				Assert.Equal(button != null, phone.Screen.Contains("(Trasferisci biglietto)") || phone.Screen.Contains("(Non desidero") || phone.Screen.Contains("(Accetta)"));
				if (button != null) Assert.Contains(button, phone.Screen);
				phone.Tap("backButton");
			}
		}
	}
}
