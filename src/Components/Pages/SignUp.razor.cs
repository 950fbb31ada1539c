/*
 * A sign-up page at /signup that collects a username, email, password and repeated password,
 * checks each field on every keystroke, and shows a colored message under it. Username and email
 * are kept in Preferences and the two passwords in SecureStorage as they are typed. This lets
 * OnInitializedAsync restore them and rerun the same checks when the page opens again. The
 * username check posts the name to the server and ignores answers for a name no longer in the
 * field. TrySignUp sends the form only when all four IsOk flags are set, and on a 201 response it
 * clears the stored values and moves to the login page.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Storage;
using System.Text.RegularExpressions;

namespace CyvaTra.Components.Pages;

[Route("/signup")]
public class SignUp : ComponentBase
{
    [Inject]
    private NavigationManager Navigation { get; set; }

    [Inject]
    private HttpClient Http { get; set; }

    /// <summary>
    /// Shape of the body of a successful sign-up response; only username is read, and it goes into
    /// DBresponse.
    /// </summary>
    private class ResponseData
    {
        public string username { get; set; }
    }



    /// <summary>
    /// Body of the username check; CheckUsername treats a message of exactly "true" as free and any
    /// other value, null included, as taken.
    /// </summary>
    private class UsernameCheckResponse
    {
        public string? message { get; set; }
    }



    /// <summary>
    /// Gets the username returned on sign-up, or an empty string when a request throws.
    /// </summary>
    private string DBresponse;




    /// <summary>
    /// Username and email start from Preferences, so values typed before leaving the page come
    /// back; the passwords start empty until OnInitializedAsync reads them from secure storage.
    /// </summary>
    private string usernameInput = Preferences.Get("username", "");
    private string passwordInput = "";
    private string passwordRepeatInput = "";
    private string emailInput = Preferences.Get("email", "");


    /// <summary>
    /// Text shown under each input; it stays null, so the paragraph is empty, until a check for
    /// that field has run.
    /// </summary>
    private string usernameMessage;
    private string emailMessage;
    private string passwordMessage;
    private string repeatPasswordMessage;

    /// <summary>
    /// Inline CSS color for each message, set together with the message: one rgb value for a passed
    /// check, another for a failed one.
    /// </summary>
    private string usernameMessageColor;
    private string emailMessageColor;
    private string passwordMessageColor;
    private string repeatPasswordMessageColor;


    /// <summary>
    /// Result of the last check for each field; TrySignUp sends nothing unless all four are true.
    /// </summary>
    private bool usernameMessageIsOk;
    private bool emailMessageIsOk;
    private bool passwordMessageIsOk;
    private bool repeatPasswordMessageIsOk;



    // Layout
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so Blazor's diffing can match each frame between
        // renders; reusing or computing them would break that matching.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "w-full h-full flex flex-col justify-center items-center text-white login");
        builder.AddMarkupContent(2, "<h1 class=\"text-6xl m-0 p-0 mb-5\">SignUp</h1>\r\n    ");

        // Username
        builder.AddMarkupContent(3, "<p class=\"text-md p-0 m-0\">Username</p>\r\n    ");
        builder.OpenElement(4, "input");
        // Each input has an oninput handler, which stores the value and reruns the check on every
        // keystroke, and also an onchange binder that writes the same field when the edit is
        // committed.
        builder.AddAttribute(5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInputUsernameChange));
        builder.AddAttribute(6, "class", "p-2 rounded-md login-element");
        builder.AddAttribute(7, "value", BindConverter.FormatValue(usernameInput));
        builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => usernameInput = value, usernameInput));
        // Tells the renderer that the onchange binder updates the value attribute, so the shown
        // value is kept in step with the field.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n    ");
        builder.OpenElement(10, "p");
        builder.AddAttribute(11, "class", "mb-5");
        builder.AddAttribute(12, "style", "color: " + usernameMessageColor + ";");
        builder.AddContent(13, usernameMessage);
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n    ");

        // Email
        builder.AddMarkupContent(15, "<p class=\"text-md p-0 m-0\">Email</p>\r\n    ");
        builder.OpenElement(16, "input");
        builder.AddAttribute(17, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, checkEmail));
        builder.AddAttribute(18, "type", "email");
        builder.AddAttribute(19, "class", "p-2 rounded-md login-element");
        builder.AddAttribute(20, "value", BindConverter.FormatValue(emailInput));
        builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => emailInput = value, emailInput));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(22, "\r\n    ");
        builder.OpenElement(23, "p");
        builder.AddAttribute(24, "class", "mb-5");
        builder.AddAttribute(25, "style", "color: " + emailMessageColor + ";");
        builder.AddContent(26, emailMessage);
        builder.CloseElement();
        builder.AddMarkupContent(27, "\r\n    ");

        // Passwort
        builder.AddMarkupContent(28, "<p class=\"text-md p-0 m-0\">Passwort</p>\r\n    ");
        builder.OpenElement(29, "input");
        builder.AddAttribute(30, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, checkPassword));
        builder.AddAttribute(31, "type", "password");
        builder.AddAttribute(32, "class", "p-2 rounded-md login-element");
        builder.AddAttribute(33, "value", BindConverter.FormatValue(passwordInput));
        builder.AddAttribute(34, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => passwordInput = value, passwordInput));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(35, "\r\n    ");
        builder.OpenElement(36, "p");
        builder.AddAttribute(37, "class", "mb-5");
        builder.AddAttribute(38, "style", "color: " + passwordMessageColor + ";");
        builder.AddContent(39, passwordMessage);
        builder.CloseElement();
        builder.AddMarkupContent(40, "\r\n    ");

        // Passwort wiederholen
        builder.AddMarkupContent(41, "<p class=\"text-md p-0 m-0\">Passwort wiederholen</p>\r\n    ");
        builder.OpenElement(42, "input");
        builder.AddAttribute(43, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, CheckRepeatPassword));
        builder.AddAttribute(44, "type", "password");
        builder.AddAttribute(45, "class", "p-2 rounded-md login-element");
        builder.AddAttribute(46, "value", BindConverter.FormatValue(passwordRepeatInput));
        builder.AddAttribute(47, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => passwordRepeatInput = value, passwordRepeatInput));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(48, "\r\n    ");
        builder.OpenElement(49, "p");
        builder.AddAttribute(50, "class", "mb-5");
        builder.AddAttribute(51, "style", "color: " + repeatPasswordMessageColor + ";");
        builder.AddContent(52, repeatPasswordMessage);
        builder.CloseElement();
        builder.AddMarkupContent(53, "\r\n    ");

        // SignUp Button
        builder.OpenElement(54, "button");
        builder.AddAttribute(55, "class", "btn1 login-element");
        // Clicking runs TrySignUp, which returns at once unless all four checks passed.
        builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TrySignUp));
        builder.AddContent(57, "SignUp");
        builder.CloseElement();
        builder.AddMarkupContent(58, "\r\n    ");

        // Link zum Login
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "flex items-center");
        builder.AddMarkupContent(61, "<p class=\"mr-1\">Hast du schon einen Account &#10140; </p>\r\n        ");
        builder.OpenComponent<NavLink>(62);
        builder.AddComponentParameter(63, "class", "text-blue-100");
        // Relative href, which NavLink resolves against the app's base URI.
        builder.AddComponentParameter(64, "href", "login");
        builder.AddAttribute(65, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.AddMarkupContent(66, "\r\n            Login\r\n        ");
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }



    protected override async Task OnInitializedAsync()
    {
        // Passwords are read before any check so the checks below see the restored values.
        passwordInput = await LoadFormSecretAsync("pw");
        passwordRepeatInput = await LoadFormSecretAsync("pwRepeat");

        // Email Kontrollieren
        if (IsValidEmail(emailInput))
        {
            // These blocks repeat the logic of checkEmail, checkPassword and CheckRepeatPassword
            // so restored values show their status without typing; they must stay in step with
            // those handlers.
            emailMessage = "Email ist Gültig";
            emailMessageColor = "rgb(34 197 94)";
            emailMessageIsOk = true;

        } else
        {
            emailMessage = "Email muss diese Vorgaben (name@server.domain) einhalten";
            emailMessageColor = "rgb(239 68 68)";
            emailMessageIsOk = false;

        }


        // Password Kontrollieren
        if (IsValidPassword(passwordInput))
        {
            passwordMessage = "Passwort ist Gültig";
            passwordMessageColor = "rgb(34 197 94)";
            passwordMessageIsOk = true;
        }
        else
        {
            passwordMessage = "Passwort muss: min 12 Zeichen, gross und klein Buchstaben, Ziffer und Sonderzeichen enthalten";
            passwordMessageColor = "rgb(239 68 68)";
            passwordMessageIsOk = false;
        }

        // Repear-Password Kontrollieren
        if (passwordRepeatInput == passwordInput)
        {
            // With both fields empty, as on a first visit, "" == "" holds, so the repeat check
            // passes while the password check above fails.
            repeatPasswordMessage = "Passwörter stimmen überein";
            repeatPasswordMessageColor = "rgb(34 197 94)";
            repeatPasswordMessageIsOk = true;
        }
        else
        {
            repeatPasswordMessage = "Passwort müssen übereinstimmen";
            repeatPasswordMessageColor = "rgb(239 68 68)";
            repeatPasswordMessageIsOk = false;
        }


        // Awaited last, after the restored fields are checked; it calls StateHasChanged itself
        // when it accepts a result.
        await CheckUsername();
    }



    /// <summary>
    /// Reads a value from SecureStorage, treating any exception as no value. If nothing is found
    /// there but Preferences holds the key, the value is read, removed from Preferences and written
    /// to SecureStorage, so later calls find it there. Returns an empty string when neither store
    /// has it, never null.
    /// </summary>
    private static async Task<string> LoadFormSecretAsync(string key)
    {
        string? value = null;
        try
        {
            value = await SecureStorage.Default.GetAsync(key);
        }
        catch (Exception)
        {
        }

        if (value == null && Preferences.ContainsKey(key))
        {
            value = Preferences.Get(key, "");
            Preferences.Remove(key);
            await StoreFormSecretAsync(key, value);
        }

        return value ?? "";
    }

    /// <summary>
    /// Writes a non-empty value to SecureStorage and removes the key for null or empty, so clearing
    /// a field deletes the entry; any exception is swallowed and the caller is not told.
    /// </summary>
    private static async Task StoreFormSecretAsync(string key, string? value)
    {
        try
        {
            if (string.IsNullOrEmpty(value))
                SecureStorage.Default.Remove(key);
            else
                await SecureStorage.Default.SetAsync(key, value);
        }
        catch (Exception)
        {
        }
    }






    /// <summary>
    /// The check is started without awaiting it, so results of overlapping requests can arrive out
    /// of order; CheckUsername drops a result whose name is no longer in the field.
    /// </summary>
    private void HandleInputUsernameChange(ChangeEventArgs e)
    {
        // e.Value can be null, leaving usernameInput null; CheckUsername then serializes it as the
        // JSON literal null.
        usernameInput = e.Value?.ToString();
        CheckUsername();
    }




    /// <summary>
    /// Captures the name before the await so the answer can be matched to it afterwards, and posts
    /// it as a bare JSON string, e.g. alice becomes "alice". A non-success status or a thrown
    /// exception leaves the previous message and flag unchanged.
    /// </summary>
    private async Task CheckUsername()
    {
        // Prüfen ob Username in DB schon vorhanden ist
        var username = usernameInput;

        try
        {

            var request = new HttpRequestMessage(HttpMethod.Post, "api/auth/CheckUsername")
            {
                Content = new StringContent(JsonSerializer.Serialize(username))
            };
            // StringContent defaults to text/plain, so the type is replaced to label the body as
            // JSON.
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");


            var response = await Http.SendAsync(request);


            if (response.IsSuccessStatusCode)
            {
                var data = await response.Content.ReadFromJsonAsync<UsernameCheckResponse>();
                // A null body, or a field that changed while waiting, drops the result. For
                // example, typing "al" then "ali" starts two checks, and if the answer for "al"
                // arrives last it is ignored.
                if (data != null && username == usernameInput)
                {
                    if (data.message == "true")
                    {
                        usernameMessage = "Username ist noch frei";
                        usernameMessageColor = "rgb(34 197 94)";
                        usernameMessageIsOk = true;
                    }
                    else
                    {
                        usernameMessage = "Username ist bereits vergeben";
                        usernameMessageColor = "rgb(239 68 68)";
                        usernameMessageIsOk = false;
                    }
                    // Saves the field's current value, which is the name that was checked.
                    Preferences.Set("username", usernameInput);
                    // Needed because the keystroke handler does not await this method, so its
                    // automatic render has already happened before the answer arrives.
                    StateHasChanged();
                }
            }
        }
        catch (Exception)
        {
            DBresponse = "";
        }
    }





    // Email prüfen
    private bool IsValidEmail(string email)
    {
        if (string.IsNullOrEmpty(email))
            return false;

        var regex = new Regex(@"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$");
        return regex.IsMatch(email);
    }
    /// <summary>
    /// Stores each email keystroke and sets message, color and flag. It saves the email to
    /// Preferences even when it is invalid, so OnInitializedAsync restores whatever was typed.
    /// </summary>
    private void checkEmail(ChangeEventArgs e)
    {
        emailInput = e.Value?.ToString();

        // Email Kontrollieren
        if (IsValidEmail(emailInput))
        {
            emailMessage = "Email ist Gültig";
            emailMessageColor = "rgb(34 197 94)";
            emailMessageIsOk = true;

        }
        else
        {
            emailMessage = "Email muss diese Vorgaben (name@server.domain) einhalten";
            emailMessageColor = "rgb(239 68 68)";
            emailMessageIsOk = false;

        }

        Preferences.Set("email", emailInput);
        StateHasChanged();
    }


    // Passwort prüfen
    // Struktur prüfen
    public static bool IsValidPassword(string password)
    {
        if (string.IsNullOrEmpty(password))
            return false;

        // Regex für Passwortanforderungen zu überprüfen
        var regex = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[@$!%*?&_.])[a-zA-Z\d@$!%*?&_.]{12,}$");

        // The lookaheads demand at least one lowercase letter, one uppercase letter, one digit and
        // one of @$!%*?&_. and the body allows only those characters, at least 12 of them.
        // Abcdefghij1! (12 characters) passes; Abcdefghij1# fails because # is not allowed, as
        // would a space or umlaut.
        return regex.IsMatch(password);
    }
    /// <summary>
    /// Stores each password keystroke, rechecks the rules and saves the value to SecureStorage
    /// without awaiting, so the handler does not wait on storage.
    /// </summary>
    private void checkPassword(ChangeEventArgs e)
    {
        passwordInput = e.Value?.ToString();
        // Password Kontrollieren
        if (IsValidPassword(passwordInput))
        {
            passwordMessage = "Passwort ist Gültig";
            passwordMessageColor = "rgb(34 197 94)";
            passwordMessageIsOk = true;
        }
        else
        {
            passwordMessage = "Passwort muss: min 12 Zeichen, gross und klein Buchstaben, Ziffer und Sonderzeichen enthalten";
            passwordMessageColor = "rgb(239 68 68)";
            passwordMessageIsOk = false;
        }

        _ = StoreFormSecretAsync("pw", passwordInput);
        StateHasChanged();
    }



    /// <summary>
    /// Compares the repeat field with the current password using ordinal string equality; the check
    /// runs when the repeat field is edited and at initialization.
    /// </summary>
    private void CheckRepeatPassword(ChangeEventArgs e)
    {
        passwordRepeatInput = e.Value?.ToString();
        // Repear-Password Kontrollieren
        if (passwordRepeatInput == passwordInput)
        {
            repeatPasswordMessage = "Passwörter stimmen überein";
            repeatPasswordMessageColor = "rgb(34 197 94)";
            repeatPasswordMessageIsOk = true;
        }
        else
        {
            repeatPasswordMessage = "Passwort müssen übereinstimmen";
            repeatPasswordMessageColor = "rgb(239 68 68)";
            repeatPasswordMessageIsOk = false;
        }

        _ = StoreFormSecretAsync("pwRepeat", passwordRepeatInput);
        StateHasChanged();
    }







    // SignUp Request
    private async Task TrySignUp()
    {
        // The request is sent only when every field passed its check.
        if (!(usernameMessageIsOk && emailMessageIsOk && passwordMessageIsOk && repeatPasswordMessageIsOk))
            return;

        // The anonymous type takes its property names from the fields, so the JSON body has the
        // keys usernameInput, emailInput, passwordInput and passwordRepeatInput.
        var requestData = new { usernameInput, emailInput, passwordInput , passwordRepeatInput };

        try
        {

            var request = new HttpRequestMessage(HttpMethod.Post, "api/auth/SignUp")
            {
                Content = new StringContent(JsonSerializer.Serialize(requestData))
            };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");


            var response = await Http.SendAsync(request);


            // Only 201 Created counts as success; any other status, or a null body, leaves the
            // form as it is with no message.
            if (response.StatusCode == System.Net.HttpStatusCode.Created)
            {
                var data = await response.Content.ReadFromJsonAsync<ResponseData>();
                if (data != null)
                {
                    DBresponse = data.username;
                    // Clears every stored form value before navigating, so a later visit to
                    // /signup starts empty; the password entries are removed from SecureStorage
                    // rather than set to empty.
                    Preferences.Set("username", "");
                    await StoreFormSecretAsync("pw", "");
                    await StoreFormSecretAsync("pwRepeat", "");
                    Preferences.Set("email", "");
                    Navigation.NavigateTo("/login");
                }
            }
        }
        catch (Exception)
        {
            DBresponse = "";
        }
    }
}
