#pragma warning disable 1591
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

    [global::Microsoft.AspNetCore.Components.RouteAttribute("/login")]
    public class Login : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "w-full h-full flex flex-col justify-center items-center gap-0 text-white login");
            __builder.AddMarkupContent(2, "<h1 class=\"text-6xl m-0 p-0 mb-5\">Login</h1>");

            // The error paragraph exists only while message is non-null; its sequence numbers 3 to
            // 5 are skipped otherwise, which keeps diffing stable.
            if (message != null)
            {
                __builder.OpenElement(3, "p");
                __builder.AddAttribute(4, "class", "bg-red-500 text-center py-4 rounded-md font-arial login-element");
                __builder.AddContent(5, message);
                __builder.CloseElement();
            }

            __builder.AddMarkupContent(6, "<p class=\"text-md p-0 m-0\">Username:</p>\r\n    ");
            __builder.OpenElement(7, "input");
            __builder.AddAttribute(8, "class", "mb-5  p-2 rounded-md login-element");
            __builder.AddAttribute(9, "value", BindConverter.FormatValue(usernameInput, null));
            __builder.AddAttribute<ChangeEventArgs>(10, "onchange",
                EventCallback.Factory.CreateBinder(this, value => usernameInput = value, usernameInput, null));
            // Marks "value" as updated by the browser, so the renderer does not treat the user's
            // typing as a stale attribute.
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();

            __builder.AddMarkupContent(11, "\r\n    ");
            __builder.AddMarkupContent(12, "<p class=\"text-md p-0 m-0\">Passwort:</p>\r\n    ");
            __builder.OpenElement(13, "input");
            __builder.AddAttribute(14, "type", "password");
            __builder.AddAttribute(15, "class", "mb-2 p-2 rounded-md login-element");
            __builder.AddAttribute(16, "value", BindConverter.FormatValue(passwordInput, null));
            __builder.AddAttribute<ChangeEventArgs>(17, "onchange",
                EventCallback.Factory.CreateBinder(this, value => passwordInput = value, passwordInput, null));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();

            __builder.AddMarkupContent(18, "\r\n    ");
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "flex mb-5 items-center");
            __builder.AddMarkupContent(21, "<p class=\"mr-2\">Angemeldet bleiben: </p>\r\n        ");
            __builder.OpenElement(22, "input");
            __builder.AddAttribute(23, "type", "checkbox");
            __builder.AddAttribute(24, "class", "h-5 w-5");
            __builder.AddAttribute(25, "checked", BindConverter.FormatValue(angemeldetBleiben, null));
            __builder.AddAttribute<ChangeEventArgs>(26, "onchange",
                EventCallback.Factory.CreateBinder(this, value => angemeldetBleiben = value, angemeldetBleiben, null));
            // Same as above for the checkbox, whose bound attribute is "checked" rather than
            // "value".
            __builder.SetUpdatesAttributeName("checked");
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(27, "\r\n    ");
            __builder.OpenElement(28, "button");
            __builder.AddAttribute(29, "class", "btn1 login-element");
            // The Login button runs FetchNotes; nothing checks the loading flag, so repeated
            // clicks send repeated requests.
            __builder.AddAttribute<MouseEventArgs>(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FetchNotes));
            __builder.AddContent(31, "Login");
            __builder.CloseElement();

            __builder.AddMarkupContent(32, "\r\n    ");
            __builder.OpenElement(33, "div");
            __builder.AddAttribute(34, "class", "flex items-center");
            __builder.AddMarkupContent(35, "<p class=\"mr-1\">Hast du noch keinen Account &#10140; </p>\r\n        ");
            __builder.OpenComponent<NavLink>(36);
            __builder.AddComponentParameter(37, "class", "text-blue-100");
            __builder.AddComponentParameter(38, "href", "signup");
            __builder.AddAttribute(39, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(40, "\r\n            SingUp\r\n        ");
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        private string usernameInput = "";
        private string passwordInput = "";
        /// <summary>
        /// The stay-signed-in choice is read from preference "ab" when the component is created,
        /// defaulting to true, so the checkbox reflects the last saved choice.
        /// </summary>
        private bool angemeldetBleiben = Preferences.Get("ab", true);
        private int id;
        private bool loading = false;
        private string? message;

        /// <summary>
        /// Mirrors the login response body; Id stays 0 when the server omits it.
        /// </summary>
        private class ResponseData
        {
            public int Id { get; set; }
            public string? message { get; set; }
        }

        [Inject]
        private NavigationManager Navigation { get; set; } = null!;

        [Inject]
        private HttpClient Http { get; set; } = null!;

        private async Task FetchNotes()
        {

            loading = true;
            var innerJson = new
            {
                UserName = usernameInput,
                Password = passwordInput,
            };
            try
            {


                var request = new HttpRequestMessage(HttpMethod.Post, "api/auth/Login")
                {
                    Content = new StringContent(System.Text.Json.JsonSerializer.Serialize(innerJson))
                };
                // The content type is set explicitly because StringContent without one is sent as
                // text/plain.
                request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var response = await Http.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadFromJsonAsync<ResponseData>();
                    if (result != null)
                    {
                        id = result.Id;

                        // Both preferences are written only after a parsed success response, so a
                        // failed login never overwrites the saved id or choice.
                        Preferences.Set("ab", angemeldetBleiben);
                        Preferences.Set("id", id);

                        // Navigation happens last so the preferences are already stored when the
                        // home page reads them.
                        Navigation.NavigateTo("/", false, false);
                    }
                    else
                    {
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
                        // The message stays null if the server sends none, and then no error
                        // paragraph renders.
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
            loading = false;
        }
    }
}
#pragma warning restore 1591
