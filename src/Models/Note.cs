/*
 * SQLite row type for a note: Id is the primary key the database assigns on insert, and each other
 * public property becomes a column.
 */
using SQLite;
using CyvaTra.Models;
using CyvaTra.Services;

namespace CyvaTra.Models;

// Edit Notes
public class Note
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Notiz { get; set; } = string.Empty;
    public string Color { get; set; } = "#fff";

    public DateTime CreatedAt { get; set; }
    
    public string Topic { get; set; }
    public string Date { get; set; }
    public DateTime DateTime { get; set; }

    public double brightness { get; set; }
}
