/*
 * SQLite row for a short note with an auto-assigned key, a title and an optional time.
 */
using System;
using CyvaTra.Services;
using SQLite;

namespace CyvaTra.Models;

// Short Notes
public class ShortNote
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public DateTime? DateTime { get; set; }
}
