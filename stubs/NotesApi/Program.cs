// Stand-in for the notes server that CyvaTra reaches over HTTP: an in-memory minimal API with
// the routes the pages call. Users and notes live only as long as the process.
using Microsoft.AspNetCore.Mvc;

namespace NotesApi;

public class Program
{
    public static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var app = builder.Build();
        var store = new Store();

        app.MapPost("api/auth/CheckUsername", ([FromBody] string username) =>
            Results.Ok(new { message = store.FindUser(username) == null ? "true" : "false" }));

        app.MapPost("api/auth/SignUp", (SignUpRequest request) =>
        {
            if (request.PasswordInput != request.PasswordRepeatInput)
                return Results.BadRequest(new { message = "Die Passwörter stimmen nicht überein" });
            var user = store.AddUser(request.UsernameInput, request.EmailInput, request.PasswordInput);
            return user == null
                ? Results.Conflict(new { message = "Username ist bereits vergeben" })
                : Results.Created((string?)null, new { username = user.Username });
        });

        app.MapPost("api/auth/Login", (LoginRequest request) =>
        {
            var user = store.FindUser(request.UserName);
            return user != null && user.Password == request.Password
                ? Results.Ok(new { id = user.Id })
                : Results.Json(new { message = "Username oder Passwort ist falsch" }, statusCode: StatusCodes.Status401Unauthorized);
        });

        app.MapPost("api/auth/getUsername", (IdRequest request) =>
        {
            var user = store.FindUser(request.Id);
            return user == null ? Results.NotFound() : Results.Ok(new { username = user.Username });
        });

        app.MapPost("api/ZalmeVel/CyvaTra/getAllNotes", (IdRequest request) =>
            Results.Ok(new { data = store.NotesOf(request.Id) }));

        app.MapPost("api/ZalmeVel/CyvaTra/addNote", (AddNoteRequest request) =>
            Results.Created((string?)null, store.AddNote(request with { Datum = null })));

        app.MapPost("api/ZalmeVel/CyvaTra/addNote/withDate", (AddNoteRequest request) =>
            Results.Created((string?)null, store.AddNote(request)));

        app.MapPost("api/ZalmeVel/CyvaTra/detailNote", (IdRequest request) =>
        {
            var note = store.FindNote(request.Id);
            return note == null ? Results.NotFound() : Results.Ok(new { data = note });
        });

        app.MapPost("api/ZalmeVel/CyvaTra/deleteNote", (IdRequest request) =>
            store.DeleteNote(request.Id) ? Results.Ok() : Results.NotFound());

        app.MapPost("api/ZalmeVel/CyvaTra/editNote/withDate", (EditNoteRequest request) =>
            store.EditNote(request) ? Results.Ok() : Results.NotFound());

        app.Run();
    }
}

public record SignUpRequest(string UsernameInput, string EmailInput, string PasswordInput, string PasswordRepeatInput);

public record LoginRequest(string UserName, string Password);

public record IdRequest(int Id);

public record AddNoteRequest(string Title, string Notiz, string Farbe, string Thema, int Id, string? Datum);

public record EditNoteRequest(string Title, string Note, int Id, string Color, string Topic, int User, string? Date);

public record User(int Id, string Username, string Email, string Password);

public class StoredNote
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string Title { get; set; } = "";
    public string Note { get; set; } = "";
    public string Color { get; set; } = "";
    public DateTime CreatedAt { get; set; }
    public string Topic { get; set; } = "";
    public string? Date { get; set; }
}

public class Store
{
    private readonly object gate = new();
    private readonly List<User> users = new();
    private readonly List<StoredNote> notes = new();
    private int lastUserId;
    private int lastNoteId;

    public User? FindUser(string username)
    {
        lock (gate)
            return users.FirstOrDefault(u => u.Username == username);
    }

    public User? FindUser(int id)
    {
        lock (gate)
            return users.FirstOrDefault(u => u.Id == id);
    }

    /// <summary>
    /// Null when the name is taken.
    /// </summary>
    public User? AddUser(string username, string email, string password)
    {
        lock (gate)
        {
            if (users.Any(u => u.Username == username))
                return null;
            var user = new User(++lastUserId, username, email, password);
            users.Add(user);
            return user;
        }
    }

    public List<StoredNote> NotesOf(int userId)
    {
        lock (gate)
            return notes.Where(n => n.UserId == userId).ToList();
    }

    public StoredNote? FindNote(int id)
    {
        lock (gate)
            return notes.FirstOrDefault(n => n.Id == id);
    }

    public StoredNote AddNote(AddNoteRequest request)
    {
        lock (gate)
        {
            var note = new StoredNote
            {
                Id = ++lastNoteId,
                UserId = request.Id,
                Title = request.Title,
                Note = request.Notiz,
                Color = request.Farbe,
                CreatedAt = DateTime.Now,
                Topic = request.Thema,
                Date = request.Datum
            };
            notes.Add(note);
            return note;
        }
    }

    public bool DeleteNote(int id)
    {
        lock (gate)
            return notes.RemoveAll(n => n.Id == id) > 0;
    }

    public bool EditNote(EditNoteRequest request)
    {
        lock (gate)
        {
            var note = notes.FirstOrDefault(n => n.Id == request.Id);
            if (note == null)
                return false;
            note.Title = request.Title;
            note.Note = request.Note;
            note.Color = request.Color;
            note.Topic = request.Topic;
            note.Date = request.Date;
            return true;
        }
    }
}
