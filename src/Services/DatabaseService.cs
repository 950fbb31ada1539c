/*
 * Wraps one asynchronous SQLite connection and offers list, fetch-by-id, save, delete and
 * delete-all for the Note and ShortNote tables. The constructor blocks until both tables exist, so
 * every method can rely on them.
 */
using SQLite;
using CyvaTra.Models;

namespace CyvaTra.Services;

public class DatabaseService
{
    private readonly SQLiteAsyncConnection _database;

    public DatabaseService(string dbPath)
    {
        // With storeDateTimeAsTicks, DateTime columns are saved as tick counts.
        _database = new SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks: true);

        _database.CreateTableAsync<Note>().Wait();
        _database.CreateTableAsync<ShortNote>().Wait();
    }

    // Edit Notes
        public Task<List<Note>> GetNotesAsync()
    {
        return _database.Table<Note>().ToListAsync();
    }

    public Task<Note> GetNoteAsync(int id)
    {
        // Resolves to null when no row has that id.
        return _database.Table<Note>().Where(n => n.Id == id).FirstOrDefaultAsync();
    }

    public Task<int> SaveNoteAsync(Note note)
    {
        // Id 0 marks an unsaved object, which InsertAsync adds and gives the key SQLite assigns;
        // any other Id updates the row with that key.
        if (note.Id != 0)
            return _database.UpdateAsync(note);

        return _database.InsertAsync(note);
    }

    public Task<int> DeleteNoteAsync(Note note)
    {
        return _database.DeleteAsync(note);
    }

    public Task<int> DeleteAllNotesAsync()
    {
        // Removes every row of the table; the result is the number of rows deleted.
        return _database.DeleteAllAsync<Note>();
    } 

    // Short Notes
    public Task<List<ShortNote>> ShortGetNotesAsync()
    {
        return _database.Table<ShortNote>().ToListAsync();
    }

    public Task<ShortNote> ShortGetNoteAsync(int id)
    {
        return _database.Table<ShortNote>().Where(n => n.Id == id).FirstOrDefaultAsync();
    }

    public Task<int> ShortSaveNoteAsync(ShortNote note)
    {
        // Same rule as SaveNoteAsync: Id 0 inserts, anything else updates.
        if (note.Id != 0)
            return _database.UpdateAsync(note);

        return _database.InsertAsync(note);
    }

    public Task<int> ShortDeleteNoteAsync(ShortNote note)
    {
        return _database.DeleteAsync(note);
    }

    public Task<int> ShortDeleteAllNotesAsync()
    {
        return _database.DeleteAllAsync<ShortNote>();
    } 
}
