/*
 * Renders a login form whose username, password and stay-logged-in inputs write back into private
 * fields through onchange binders, and whose button runs TryLogin. TryLogin posts the two strings
 * as JSON to api/auth/Login with the injected HttpClient. On a success status with a parsed body,
 * it stores the checkbox choice and the returned Id in Preferences and navigates to the root.
 * Every other outcome sets id to 0, and may set message, which the next render shows in a red
 * paragraph above the inputs.
 */
#nullable enable

namespace CyvaTra.Components.Pages
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Maui.Storage;
    using System.Net.Http.Json;

    [Route("/login")]
    public class Login : ComponentBase
    {
        /// <summary>
        /// Sequence numbers are fixed literals per source position, so the optional message
        /// paragraph keeps 3 to 5 whether or not it renders, and the diff matches frames correctly.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "w-full h-full flex flex-col justify-center items-center gap-0 text-white login");
            builder.AddMarkupContent(2, "<h1 class=\"text-6xl m-0 p-0 mb-5\">Login</h1>");

            if (message != null)
            {
                builder.OpenElement(3, "p");
                builder.AddAttribute(4, "class", "bg-red-500 text-center py-4 rounded-md font-arial login-element");
                builder.AddContent(5, message);
                builder.CloseElement();
            }

            builder.AddMarkupContent(6, "<p class=\"text-md p-0 m-0\">Username:</p>\r\n    ");
            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "class", "mb-5  p-2 rounded-md login-element");
            // The field's current text is written into value, and the binder on the next line
            // writes the browser's value back on change, so the field only updates when the input
            // commits, not on every keystroke.
            builder.AddAttribute(9, "value", BindConverter.FormatValue(usernameInput, null));
            builder.AddAttribute(10, "onchange",
                EventCallback.Factory.CreateBinder(this, value => usernameInput = value, usernameInput, null));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(11, "\r\n    ");
            builder.AddMarkupContent(12, "<p class=\"text-md p-0 m-0\">Passwort:</p>\r\n    ");
            builder.OpenElement(13, "input");
            builder.AddAttribute(14, "type", "password");
            builder.AddAttribute(15, "class", "mb-2 p-2 rounded-md login-element");
            builder.AddAttribute(16, "value", BindConverter.FormatValue(passwordInput, null));
            builder.AddAttribute(17, "onchange",
                EventCallback.Factory.CreateBinder(this, value => passwordInput = value, passwordInput, null));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(18, "\r\n    ");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "flex mb-5 items-center");
            builder.AddMarkupContent(21, "<p class=\"mr-2\">Angemeldet bleiben: </p>\r\n        ");
            builder.OpenElement(22, "input");
            builder.AddAttribute(23, "type", "checkbox");
            builder.AddAttribute(24, "class", "h-5 w-5");
            // The checkbox is bound through checked instead of value, and the binder converts the
            // event value to bool.
            builder.AddAttribute(25, "checked", BindConverter.FormatValue(angemeldetBleiben, null));
            builder.AddAttribute(26, "onchange",
                EventCallback.Factory.CreateBinder(this, value => angemeldetBleiben = value, angemeldetBleiben, null));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(27, "\r\n    ");
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "class", "btn1 login-element");
            // The Login button runs TryLogin; nothing checks the loading flag, so repeated
            // clicks send repeated requests.
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TryLogin));
            builder.AddContent(31, "Login");
            builder.CloseElement();

            builder.AddMarkupContent(32, "\r\n    ");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "flex items-center");
            builder.AddMarkupContent(35, "<p class=\"mr-1\">Hast du noch keinen Account &#10140; </p>\r\n        ");
            builder.OpenComponent<NavLink>(36);
            builder.AddComponentParameter(37, "class", "text-blue-100");
            // The href is relative and is resolved against the app's base URI.
            builder.AddComponentParameter(38, "href", "signup");
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddMarkupContent(40, "\r\n            SingUp\r\n        ");
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        private string usernameInput = "";
        private string passwordInput = "";
        /// <summary>
        /// The initializer reads Preferences key "ab" when the component is constructed, defaulting
        /// to true when it was never stored.
        /// </summary>
        private bool angemeldetBleiben = Preferences.Get("ab", true);
        /// <summary>
        /// Holds the Id returned by the last login; every path except a successful parse sets it to
        /// 0.
        /// </summary>
        private int id;
        private bool loading = false;
        private string? message;

        /// <summary>
        /// ReadFromJsonAsync uses web serializer defaults, which are case-insensitive, so JSON keys
        /// such as "id" and "message" fill these properties.
        /// </summary>
        private class ResponseData
        {
            public int Id { get; set; }
            public string? message { get; set; }
        }

        /// <summary>
        /// Set by Blazor's injection after construction; null! only silences the nullable warning,
        /// so these are usable only once injection has run.
        /// </summary>
        [Inject]
        private NavigationManager Navigation { get; set; } = null!;

        [Inject]
        private HttpClient Http { get; set; } = null!;

        private async Task TryLogin()
        {

            loading = true;
            // Serialized with default JsonSerializer options, so the JSON keys stay exactly
            // UserName and Password.
            var innerJson = new
            {
                UserName = usernameInput,
                Password = passwordInput,
            };
            try
            {


                // The relative path is resolved against Http.BaseAddress; without a base address
                // SendAsync throws, and the catch below handles it.
                var request = new HttpRequestMessage(HttpMethod.Post, "api/auth/Login")
                {
                    Content = new StringContent(System.Text.Json.JsonSerializer.Serialize(innerJson))
                };
                // StringContent defaults to text/plain, so the content type is replaced with
                // application/json here.
                request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var response = await Http.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadFromJsonAsync<ResponseData>();
                    // ReadFromJsonAsync returns null when the body is the JSON literal null.
                    if (result != null)
                    {
                        id = result.Id;

                        // Preferences are written only after a successful parse, so a failed
                        // attempt leaves the stored "ab" and "id" unchanged.
                        Preferences.Set("ab", angemeldetBleiben);
                        Preferences.Set("id", id);

                        // forceLoad false keeps client-side navigation; replace false adds a
                        // history entry.
                        Navigation.NavigateTo("/", false, false);
                    }
                    else
                    {
                        // A success status with a null body leaves message untouched and stays on
                        // the page.
                        id = 0;
                    }
                }
                else
                {
                    // A failed status is still parsed as ResponseData so the server's message can
                    // be shown; a non-JSON error body throws and lands in the catch.
                    var result = await response.Content.ReadFromJsonAsync<ResponseData>();
                    if (result != null)
                    {
                        // If the server omits message, this sets it to null and no error paragraph
                        // renders.
                        message = result.message;
                    }
                    id = 0;
                }
            }
            catch (Exception)
            {
                // Any exception, including network failure or unreadable JSON, resets id to 0 and
                // shows that the login failed.
                id = 0;
                message = "Login fehlgeschlagen, der Server ist nicht erreichbar oder antwortet fehlerhaft.";
            }
            // The catch handles every Exception, so this line runs after each attempt that
            // finishes, whatever its outcome.
            loading = false;
        }
    }
}
