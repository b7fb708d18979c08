namespace ZendeRio.Core.Models;

/// <summary>Formato a baixar de um livro da biblioteca — define o tipo de player acionado.</summary>
public enum BookFormat
{
    Daisy,
    Epub,
}
