using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

// Handles the login and register for the multiplayer.
public class Login : MonoBehaviour
{
	public bool autoLogin;

	public Board board;
	public DisplayBar displayBar;

	[Header("Login GUI")]
	public InputField loginUsername;
	public InputField loginPassword;
	public Button loginButton;

	[Header("Register GUI")]
	public InputField registerUsername;
	public InputField registerEmail;
	public InputField registerPassword;
	public InputField registerConfirm;
	public Button registerButton;
	public Sprite greenCheckmark;
	public Sprite redX;
	public Image usernameImage;
	public Image emailImage;
	public Image passwordImage;
	public Image confirmImage;

	[Header("Other GameObjects")]
	public GameObject registerGO;
	public GameObject loginGO;
	public Button registerCloseButton;
	public Button createAccountButton;
	public GameObject accountCreatedTextGO;
	public Text errorText;

	[Header("Database URLs")]
	private static readonly string loginURL = "http://game-server.example/quint_php/login.php";
	public static readonly string checkURL = "http://game-server.example/quint_php/check_username.php";

	// Checks that username does not already exist in database, email is an actual email address, and the passwords match.
	// Must also have a username and password in login fields.
	private bool validUsername = false, validEmail = false, validPassword = false, passwordMatch = false;

	// Adds a listener to the login to send off the loginURL.
	// 		Will turn off login GameObject or display error messages.
	// Adds a listener to the register to create account if the data entered is valid and sends its to the loginURL to add to database.
	// Automatically sets the username and password in login if it can.
	void Start() 
	{
		loginButton.onClick.AddListener(OnLoginPressed);
		registerButton.onClick.AddListener(OnRegisterPressed);
		// Stays disabled until username, email, password and confirm are all valid.
		registerButton.interactable = false;

		registerUsername.onEndEdit.AddListener(OnEndEditUsername);
		registerEmail.onEndEdit.AddListener(OnEndEditEmail);
		registerPassword.onEndEdit.AddListener(OnEndEditPassword);
		// Confirm is checked on every keystroke, against the password text at that moment.
		registerConfirm.onValueChanged.AddListener(OnValueChangedConfirm);

		registerCloseButton.onClick.AddListener(OnRegisterClosePressed);
		createAccountButton.onClick.AddListener(OnCreateAccountPressed);

		registerGO.SetActive(false);
		accountCreatedTextGO.SetActive(false);

		// PlayerPrefs.GetString returns an empty string for a missing key, so auto-login needs
		// both values saved.
		if (autoLogin && PlayerPrefs.GetString("username") != System.String.Empty && PlayerPrefs.GetString("password") != System.String.Empty)
		{
			StartCoroutine(LoginUser(PlayerPrefs.GetString("username"), PlayerPrefs.GetString("password")));
		}
	}

	// Makes sure that the email is of valid format.
	public bool IsValidEmail(string email)
	{
		// Local part is word chars and the listed symbols, split by single dots. The domain is
		// dotted labels ending in 2 to 4 letters, or four groups of 1 to 3 digits.
		Regex regex = new Regex(@"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$");
		Match match = regex.Match(email);
		return match.Success;
	}

	// Returns true if all fields are valid.
	private bool CanRegister()
	{
		return validUsername && validEmail && validPassword && passwordMatch;
	}

	// Turns off the register GO.
	private void OnRegisterClosePressed()
	{
		registerGO.SetActive(false);
	}

	// Turns on the register GO.
	private void OnCreateAccountPressed()
	{
		registerUsername.text = System.String.Empty;
		registerEmail.text = System.String.Empty;
		registerPassword.text = System.String.Empty;
		registerConfirm.text = System.String.Empty;

		usernameImage.sprite = redX;
		emailImage.sprite = redX;
		passwordImage.sprite = redX;
		confirmImage.sprite = redX;

		registerGO.SetActive(true);
	}

	// Checks to see if it should be able to register yet.
	private void UpdateRegisterButton()
	{
		// This only enables the button. Each failing handler disables it itself.
		if (CanRegister())
		{
			registerButton.interactable = true;
		}
	}

	// Checks to see if a username exists.
	private void OnEndEditUsername(string username)
	{
		StartCoroutine(CheckUsername(username));
	}

	// Checks to see if an email is valid.
	private void OnEndEditEmail(string email)
	{
		if (!IsValidEmail(email))
		{
			registerButton.interactable = false;
			emailImage.sprite = redX;
			validEmail = false;
		}
		else
		{
			emailImage.sprite = greenCheckmark;
			validEmail = true;
			UpdateRegisterButton();
		}
	}

	// Checks to see if password is valid; not empty.
	private void OnEndEditPassword(string password)
	{
		if (password == System.String.Empty)
		{
			registerButton.interactable = false;
			passwordImage.sprite = redX;
			validPassword = false;
		}
		else
		{
			passwordImage.sprite = greenCheckmark;
			validPassword = true;
			UpdateRegisterButton();
		}
	}

	// Checks to see if the password and the confirm are the same to enable registering.
	private void OnValueChangedConfirm(string password)
	{
		if (password == registerPassword.text)
		{
			confirmImage.sprite = greenCheckmark;
			passwordMatch = true;
			UpdateRegisterButton();
		}
		else
		{
			registerButton.interactable = false;
			confirmImage.sprite = redX;
			passwordMatch = false;
		}
	}

	// On login click, call LoginUser with the login username and password.
	private void OnLoginPressed()
	{
		StartCoroutine(LoginUser(loginUsername.text, loginPassword.text));
	}

	// On register click, call RegisterUser with the register username, password, and email.
	private void OnRegisterPressed()
	{
		StartCoroutine(RegisterUser(registerUsername.text, registerPassword.text, registerEmail.text));
	}

	// Logins in the user.  
	// Turns off the login and register GO.
	// Sets the username and password of the player.
	// Calls the login script with the username and password and gets back whether or not the account exists.
	//		If the account exists, set the id and start the intro on the board game.
	//		Else, show an error message.
	public IEnumerator LoginUser(string username, string password)
	{
		WWWForm form = new WWWForm();
		form.AddField("action_post", "Login");
		form.AddField("username_post", username);
		form.AddField("password_post", password);
		// The same endpoint handles login and register, so email is sent empty here.
		form.AddField("email_post", System.String.Empty);

		WWW www = new WWW(loginURL, form);
		yield return new WaitUntil(() => www.isDone);

		int id;
		// A reply that parses as an integer is the player id. Any other reply is shown as the
		// error text.
		if (int.TryParse(www.text, out id))
		{
			loginGO.SetActive(false);
			// The fields are empty during auto-login, so the saved values are kept rather than
			// overwritten with blanks.
			if (loginUsername.text != System.String.Empty)
			{
				username = loginUsername.text;
				PlayerPrefs.SetString("username", username);
			}
			if (loginPassword.text != System.String.Empty)
			{
				PlayerPrefs.SetString("password", loginPassword.text);
			}
			PlayerPrefs.SetInt("id", id);
			loginGO.SetActive(false);
			registerGO.SetActive(false);
			displayBar.usernameText.text = PlayerPrefs.GetString("username");
			StartCoroutine(board.PlayIntro(3f));
		}
		else
		{
			errorText.text = www.text;
		}
	}

	// Registers the user.
	// Sends the data to the login script for the new account to be put into the database.
	// If the registration send back "Registered", turn off the register GO and turn on the acountCreated text for 2 seconds.
	public IEnumerator RegisterUser(string username, string password, string email)
	{
		WWWForm form = new WWWForm();
		form.AddField("action_post", "Register");
		form.AddField("username_post", username);
		form.AddField("password_post", password);
		form.AddField("email_post", email);

		WWW www = new WWW(loginURL, form);
		yield return new WaitUntil(() => www.isDone);

		// Only the exact reply "Registered" counts. Any other reply leaves the panel open with no
		// message.
		if (www.text == "Registered")
		{
			OnRegisterClosePressed();
			errorText.text = System.String.Empty;
			accountCreatedTextGO.SetActive(true);
			yield return new WaitForSeconds(2f);
			// The text fades out over one second but its GameObject stays active.
			accountCreatedTextGO.GetComponent<Text>().CrossFadeAlpha(0f, 1f, false);
		}
	}

	// Uses the check username script to see if a username exists already in the database.
	// Disable the interactious of the register button so players can not create an account without a valid username.
	public IEnumerator CheckUsername(string username)
	{
		WWWForm form = new WWWForm();
		form.AddField("username_post", username);

		WWW www = new WWW(checkURL, form);
		yield return new WaitUntil(() => www.isDone);

		int id;
		// An integer reply means the name is taken. Any other reply marks it as available.
		if (int.TryParse(www.text, out id))
		{
			registerButton.interactable = false;
			usernameImage.sprite = redX;
			validUsername = false;
		}
		else
		{
			usernameImage.sprite = greenCheckmark;
			validUsername = true;
			UpdateRegisterButton();
		}
	}
}
