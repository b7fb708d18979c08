using ZendeRio.Core.Enums;
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Infrastructure.Braille.Liblouis;

/// <summary>
/// Tradutor de braille cuja tabela Liblouis pode ser trocada em runtime sem reabrir o leitor.
///
/// Mantém uma instância de LiblouisBrailleTranslator por (idioma, módulo) e expõe o método SetTable
/// — chamado quando o utilizador muda o idioma ou o nº de pontos nas opções.
/// A troca é thread-safe: o pipeline pode estar a paginar uma página enquanto o toque do display está
/// a mudar a tabela, e nunca queremos que leia uma instância meia-criada.
///
/// Se a tabela pedida não carregar (ficheiro em falta, etc.), o erro é registado e passa a ser usado
/// o SimpleBrailleTranslator — preferimos braille possivelmente errado a uma falha total a meio da leitura.
/// </summary>
public class SwitchableBrailleTranslator : IBrailleTranslator
{
    private readonly string _tablesPath;
    /// <summary>
    /// Reads and writes of this field go through _gate. It is never null, because BuildInner always
    /// returns a translator.
    /// </summary>
    private IBrailleTranslator _inner;
    private BrailleLanguage _language;
    private BrailleDotMode _dotMode;
    private readonly object _gate = new();

    public SwitchableBrailleTranslator(string tablesPath, BrailleLanguage initialLanguage, BrailleDotMode initialDotMode)
    {
        _tablesPath = tablesPath ?? throw new ArgumentNullException(nameof(tablesPath));
        _language = initialLanguage;
        _dotMode = initialDotMode;
        // The constructor does not throw for a missing or unloadable table, because BuildInner
        // falls back.
        _inner = BuildInner(initialLanguage, initialDotMode);
    }

    /// <summary>Nome da tabela liblouis atualmente ativa (útil para log e UI de depuração).</summary>
    public string TableName
    {
        get
        {
            lock (_gate) return _inner.TableName;
        }
    }

    public BrailleLanguage CurrentLanguage
    {
        get { lock (_gate) return _language; }
    }

    public BrailleDotMode CurrentDotMode
    {
        get { lock (_gate) return _dotMode; }
    }

    /// <summary>
    /// Troca a tabela em runtime. Se já for a atual, é no-op. Se a nova tabela falhar a carregar,
    /// passa a ser usado o SimpleBrailleTranslator. Devolve true se mudou (e false se foi no-op).
    /// </summary>
    public bool SetTable(BrailleLanguage language, BrailleDotMode dotMode)
    {
        lock (_gate)
        {
            // The pair is compared against what was requested, not what was loaded. A pair that
            // fell back is therefore never retried by asking again.
            if (language == _language && dotMode == _dotMode) return false;

            // The build runs inside the lock, so a Translate call arriving meanwhile waits until
            // the swap completes.
            var newer = BuildInner(language, dotMode);
            _inner = newer;
            _language = language;
            _dotMode = dotMode;
            BrailleLog.Log($"[Switchable] Tabela trocada → {language}/{(int)dotMode}pt (tabela='{newer.TableName}').");
            return true;
        }
    }

    public byte[] Translate(string text)
    {
        IBrailleTranslator snapshot;
        // Only the reference is taken under the lock. A swap during a long translation leaves that
        // call on the old table.
        lock (_gate) snapshot = _inner;
        return snapshot.Translate(text);
    }

    /// <summary>Cria o tradutor interno. Se a tabela falhar a carregar, degrada para o SimpleBrailleTranslator.</summary>
    private IBrailleTranslator BuildInner(BrailleLanguage language, BrailleDotMode dotMode)
    {
        var file = BrailleTableCatalog.GetTableFile(language, dotMode);
        try
        {
            // Any exception counts as a load failure here, including a missing DLL or the widechar
            // check.
            return new LiblouisBrailleTranslator(file, _tablesPath);
        }
        catch (Exception ex)
        {
            BrailleLog.Log($"[Switchable] Falha a carregar liblouis '{file}' ({language}/{(int)dotMode}pt): {ex.Message}. A usar SimpleBrailleTranslator.");
            return new SimpleBrailleTranslator();
        }
    }
}
