/*
 * Fields a search can target: Title, Author, Isbn, Category or Keyword.
 */
namespace ZendeRio.Core.Models;

public enum SearchField
{
    Title,
    Author,
    Isbn,
    Category,
    Keyword,
}
