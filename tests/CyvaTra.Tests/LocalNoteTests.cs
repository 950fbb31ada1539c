/*
 * Exercises the local note pages for creating, listing, showing and editing against the app's
 * SQLite DatabaseService, and checks both the rendered markup and the stored rows. SaveNote seeds
 * a row directly, so the detail and edit pages have something to load by Id. Unsaved input is kept
 * in Preferences under page-specific keys. The tests read those keys to check that typing survives
 * a new render or a refused save, and that a reset removes it.
 */
using Bunit;
using CyvaTra.Components.Pages;
using CyvaTra.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.Storage;

namespace CyvaTra.Tests;

public class LocalNoteTests : PageTest
{
    public LocalNoteTests(AppFixture fixture) : base(fixture)
    {
    }

    /// <summary>
    /// Returns the saved object, whose Id the detail and edit tests pass on, so they rely on
    /// SaveNoteAsync filling that Id in.
    /// </summary>
    private async Task<Note> SaveNote(string text = "Erste Zeile")
    {
        var note = new Note { Title = "Einkauf", Notiz = text, Color = "#ffffff", Topic = "Info", CreatedAt = DateTime.Now };
        await Database.SaveNoteAsync(note);
        return note;
    }

    [Fact]
    public async Task CreatedNoteIsListedUnderLocalNotes()
    {
        var create = Render<AddNote>();
        create.Find("input[type=text]").Input("Milch");
        create.Find("textarea").Input("Zwei Liter");
        // ClickAsync awaits the page's async handler, so the note is in SQLite before the asserts
        // run.
        await create.Find("button.btn1").ClickAsync(new());

        var saved = Assert.Single(await Database.GetNotesAsync());
        Assert.Equal(("Milch", "Zwei Liter"), (saved.Title, saved.Notiz));
        Assert.EndsWith("/notizen", Navigation.Uri);

        var list = Render<Notizen>();
        list.WaitForAssertion(() => Assert.Contains("Milch", list.Find("a[href='/notizen/local/" + saved.Id + "']").TextContent));
    }

    [Fact]
    public async Task CalendarDateIsSavedWithTheNote()
    {
        var create = Render<AddNote>();
        // Ticking the checkbox through its input event brings the date into the save; the date
        // input takes text in yyyy-MM-dd form.
        create.Find("input[type=checkbox]").Input(new ChangeEventArgs { Value = true });
        create.Find("input[type=date]").Input("2026-12-24");
        create.Find("input[type=text]").Input("Geschenke");
        create.Find("textarea").Input("Einpacken");
        await create.Find("button.btn1").ClickAsync(new());

        var saved = Assert.Single(await Database.GetNotesAsync());
        Assert.Equal(new DateTime(2026, 12, 24), saved.DateTime);
        var list = Render<Notizen>();
        // The list shows the stored day with the current culture's short date pattern "d".
        list.WaitForAssertion(() => Assert.Contains(new DateTime(2026, 12, 24).ToString("d"), list.Find("a[href='/notizen/local/" + saved.Id + "']").TextContent));
    }

    [Fact]
    public async Task EmptyTitleIsRefused()
    {
        var create = Render<AddNote>();
        create.Find("textarea").Input("Ohne Titel");
        await create.Find("button.btn1").ClickAsync(new());

        // A note without a title is refused with a message and nothing is saved, yet the typed
        // text stays in the AddNote-Note draft.
        Assert.Contains("Titel darf nicht leer sein", create.Markup);
        Assert.Empty(await Database.GetNotesAsync());
        Assert.Equal("Ohne Titel", Preferences.Get("AddNote-Note", ""));
    }

    [Fact]
    public async Task DetailShowsNoteWithLinkAndDeletes()
    {
        var note = await SaveNote("Siehe https://example.org/liste\nzweite Zeile");

        var detail = Render<NotizenDetailLocal>(p => p.Add(d => d.Id, note.Id));
        // The URL in the text becomes a link with that URL as its href, and the text after the
        // newline still shows.
        detail.WaitForAssertion(() => Assert.Equal("https://example.org/liste", detail.Find("p.fontDetail a").GetAttribute("href")));
        Assert.Contains("Einkauf", detail.Find("h1").TextContent);
        Assert.Contains("zweite Zeile", detail.Markup);

        await detail.Find("span.trash").ClickAsync(new());
        // The trash icon reveals the YesNo dialog by removing its hidden class; the first button
        // then confirms the deletion.
        Assert.DoesNotContain("hidden", detail.Find("div.YesNo").ClassName);
        await detail.FindAll("div.YesNo button")[0].ClickAsync(new());

        Assert.Empty(await Database.GetNotesAsync());
        Assert.EndsWith("/notizen", Navigation.Uri);
    }

    [Fact]
    public async Task EditSavesAllFields()
    {
        var note = await SaveNote();
        var unchanged = Render<NotizenEditLocal>(p => p.Add(e => e.Id, note.Id));
        // WaitForElement waits until the note has loaded. Saving with the checkbox left off keeps
        // Date null.
        await unchanged.WaitForElement("button.btn1").ClickAsync(new());
        Assert.Null((await Database.GetNoteAsync(note.Id)).Date);

        var edit = Render<NotizenEditLocal>(p => p.Add(e => e.Id, note.Id));
        await edit.WaitForElement("input[type=checkbox]").InputAsync(new ChangeEventArgs { Value = true });
        edit.Find("input[type=text]").Input("Wocheneinkauf");
        edit.Find("textarea").Input("Brot");
        edit.Find("input[type=color]").Input("#123456");
        edit.Find("select").Input("Termin");
        edit.Find("input[type=date]").Input("2026-12-31");
        await edit.Find("button.btn1").ClickAsync(new());

        var saved = await Database.GetNoteAsync(note.Id);
        // Date holds the picked day as ISO text with a midnight time, in the form
        // yyyy-MM-ddT00:00:00, next to DateTime, which holds the same day.
        Assert.Equal(("Wocheneinkauf", "Brot", "#123456", "Termin", new DateTime(2026, 12, 31), "2026-12-31T00:00:00"),
            (saved.Title, saved.Notiz, saved.Color, saved.Topic, saved.DateTime, saved.Date));
    }

    [Fact]
    public async Task EditDraftReturnsUntilReset()
    {
        var note = await SaveNote();
        var first = Render<NotizenEditLocal>(p => p.Add(e => e.Id, note.Id));
        await first.WaitForElement("input[type=text]").InputAsync("Entwurf");
        first.Find("input[type=checkbox]").Input(new ChangeEventArgs { Value = true });
        // Clearing the date input to an empty string still leaves the title draft in place for the
        // next render.
        first.Find("input[type=date]").Input("");

        var reopened = Render<NotizenEditLocal>(p => p.Add(e => e.Id, note.Id));
        // The draft typed into the first instance is kept per note in Preferences, so a second
        // instance for the same Id starts from it.
        Assert.Equal("Entwurf", reopened.WaitForElement("input[type=text]").GetAttribute("value"));

        await reopened.Find("p.cursor-pointer").ClickAsync(new());
        // Reset reloads the stored title and deletes the draft key, which is the note's Id
        // followed by EditNote-local-Title, for example 1EditNote-local-Title for note 1.
        reopened.WaitForAssertion(() => Assert.Equal("Einkauf", reopened.Find("input[type=text]").GetAttribute("value")));
        Assert.False(Preferences.ContainsKey(note.Id + "EditNote-local-Title"));
    }
}
