namespace ZendeRio.Core.Interfaces;

/// <summary>
/// Traduz texto impresso em letras pontilhadas — células de 6 ou 8 pontos dentro do mesmo padrão
/// (ISO Braille / Unicode). Na leitura o usuário escolhe entre 6 e 8 nas Configurações; na
/// entrada pelo teclado braille é sempre 8 (ele envia os 8 pontos), independente dessa escolha.
/// </summary>
public interface IBrailleTranslator
{
    string TableName { get; }

    /// <summary>Um byte de 8 bits por célula braille gerada a partir do texto de entrada.</summary>
    byte[] Translate(string text);
}
