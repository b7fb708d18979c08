/*
 * Stores the application's settings, user profiles, the active-profile marker and scanned
 * documents with their pages in one SQLite file, using a single connection that the constructor
 * opens and every operation shares. The constructor places the file beside the logs folder and
 * runs InitializeDatabase, which creates the tables and then adds later columns through
 * AddColumnIfMissing, so older files pick up the current schema. Each public async method first
 * calls EnsureConnection, which reopens a closed connection or throws when there is none. Every
 * async public method catches its own exceptions and logs them or returns an empty or null result;
 * only SaveDocumentAsync rethrows. Profiles and pages keep list-shaped data as JSON text in single
 * columns, built with the shared generated serializer context.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using Serilog;
using Windows.Storage; // Para ApplicationData

namespace ZendeRio.Infrastructure.Persistence
{
    // Classe responsável pela persistência dos dados da aplicação usando SQLite
    public class SqlitePersistenceService : IPersistenceService, IDisposable
    {
        /// <summary>
        /// The one connection used by all reads and writes. It stays null when the constructor
        /// fails and becomes null again after Dispose, and in both cases EnsureConnection then
        /// throws.
        /// </summary>
        private SqliteConnection? _connection;
        /// <summary>
        /// The file name under the application folder. Changing it makes the service create and use
        /// a new, empty database instead of the existing one.
        /// </summary>
        private const string DbFileName = "ZendeRio_v5.db";
        private readonly ILoggerService _logger;
        /// <summary>
        /// Set only after every schema step in InitializeDatabase has succeeded, so the early
        /// return there can never skip a partly built schema.
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Resolves the database path, creates the connection and builds the schema. Any failure is
        /// logged and not rethrown, so the object is still created; later calls then fail inside
        /// EnsureConnection or hit missing tables, and they log those errors too.
        /// </summary>
        public SqlitePersistenceService(ILoggerService logger)
        {
            _logger = logger;

            try
            {
                // Descobre onde guardar o ficheiro em modo WinUI/MSIX
                // Pasta da app (empacotada) ou LocalApplicationData/ZendeRio, como os registos (LogContext)
                string localFolder = Path.GetDirectoryName(ZendeRio.Core.Diagnostics.LogContext.ResolveLogsFolder())!;
                string dbPath = Path.Combine(localFolder, DbFileName);
                // A plain Data Source string. SQLite creates the file on first open if it does not
                // yet exist.
                string connectionString = $"Data Source={dbPath}";

                _logger.Log($"[SQLite] Conexão: {dbPath}");

                // Creating the connection does not open the file. InitializeDatabase opens it on
                // the next line.
                _connection = new SqliteConnection(connectionString);
                // This must run after _connection is assigned, because InitializeDatabase
                // dereferences it without a null check.
                InitializeDatabase();
            }
            catch (Exception ex)
            {
                _logger.LogError("[SQLite FATAL] Erro no construtor.", ex);
            }
        }

        // Garante que as tabelas necessárias existem na base de dados, caso a app esteja a correr pela primeira vez
        private void InitializeDatabase()
        {
            // Makes repeated calls cheap. Once the schema is in place, a later call returns
            // without touching the database.
            if (_isInitialized) return;
            // The steps below run in a fixed order: first the CREATE TABLE statements, then the
            // column migrations, which need their tables to exist, then AppSession. An exception
            // at any step skips the remaining steps and leaves _isInitialized false.
            try
            {
                // Abre a ligação apenas quando é necessário
                if (_connection!.State != System.Data.ConnectionState.Open)
                    _connection!.Open();

                // Cria a tabela Settings se não existir
                var cmdSettings = _connection!.CreateCommand();
                // Key is the primary key, so each setting name can hold only one row.
                // SaveSettingAsync relies on this for its INSERT OR REPLACE.
                cmdSettings.CommandText = @"
                    CREATE TABLE IF NOT EXISTS Settings (
                        Key TEXT PRIMARY KEY NOT NULL,
                        Value TEXT NOT NULL
                    );";
                cmdSettings.ExecuteNonQuery();

                // Cria a tabela Documents se não existir
                var cmdDocs = _connection!.CreateCommand();
                // Id holds a Guid as text. ScanDate is text in round-trip format, written by
                // SaveDocumentAsync and sorted as text by GetDocumentHistoryAsync.
                cmdDocs.CommandText = @"
                    CREATE TABLE IF NOT EXISTS Documents (
                        Id TEXT PRIMARY KEY NOT NULL, 
                        Title TEXT, 
                        ScanDate TEXT NOT NULL,
                        RecognizedText TEXT,
                        OriginalImagePath TEXT,
                        AudioFilePath TEXT,
                        IsProcessed INTEGER NOT NULL 
                    );";
                cmdDocs.ExecuteNonQuery();

                // Cria a tabela DocumentPages para suporte a PDFs multi-página
                var cmdPages = _connection!.CreateCommand();
                // Pages are linked to their document by the DocumentId text column.
                // DeleteDocumentAsync removes them before the parent row. This CREATE statement
                // has no WordBoxesJson column; the migration adds it further down.
                cmdPages.CommandText = @"
                    CREATE TABLE IF NOT EXISTS DocumentPages (
                        Id TEXT PRIMARY KEY NOT NULL,
                        DocumentId TEXT NOT NULL,
                        PageNumber INTEGER NOT NULL,
                        ImagePath TEXT,
                        PageText TEXT,
                        AudioFilePath TEXT,
                        FOREIGN KEY(DocumentId) REFERENCES Documents(Id)
                    );";
                cmdPages.ExecuteNonQuery();

                // Cria a tabela completa de Profiles
                var cmdProfiles = _connection!.CreateCommand();
                // Id is an AUTOINCREMENT integer key, so an insert that binds NULL for Id gets a
                // new id that SaveProfileAsync then reads back. A fresh database gets only the
                // columns listed here. ContrastCycleJson, ContrastProfileIndex, WordSpacing,
                // ImageModeFilterIndex, ImageContrastProfileIndex, BrailleLanguage,
                // BrailleDotMode, FocusCurtainMaskStart and FocusCurtainMaskEnd come only from the
                // AddColumnIfMissing calls below.
                cmdProfiles.CommandText = @"
                    CREATE TABLE IF NOT EXISTS Profiles (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        Name TEXT NOT NULL,
                        Type INTEGER NOT NULL,
                        IsFactoryPreset INTEGER NOT NULL,
                        TtsSpeed REAL,
                        TtsVoiceId TEXT,
                        OcrLanguage TEXT,
                        AutoStartTtsAfterScan INTEGER,
                        AutoSendToBrailleAfterScan INTEGER,
                        DefaultPrinterName TEXT,
                        IsReferenceLineEnabled INTEGER,
                        ReferenceLineThickness REAL,
                        FocusCurtainMode INTEGER,
                        IsFocusCurtainEnabled INTEGER,
                        FocusCurtainY REAL,
                        FocusCurtainGapHeight REAL,
                        FocusCurtainX REAL,
                        FocusCurtainGapWidth REAL,
                        FocusCurtainOpacity REAL,
                        UiFontSizeScale REAL,
                        ReadingFontSize REAL,
                        FontFamily TEXT,
                        IsLineReadingEnabled INTEGER,
                        HighlightOutlineColor TEXT,
                        HighlightTextColor TEXT,
                        MenuVoiceId TEXT,
                        IsTextRepetitionEnabled INTEGER,
                        TextRepetitionCount INTEGER,
                        TextRepetitionGuideWord TEXT,
                        TextRepetitionByWord INTEGER,
                        IsSyllabicReadingEnabled INTEGER,
                        SyllableDelay REAL,
                        MinSyllablesForSplit INTEGER,
                        IsWordDelayEnabled INTEGER,
                        WordDelay REAL,
                        IsSentenceDelayEnabled INTEGER,
                        SentenceDelay REAL,
                        LineSpacing REAL,
                        IsBlockModeEnabled INTEGER,
                        WordsPerLine INTEGER,
                        LinesPerBlock INTEGER,
                        IsWordHighlightEnabled INTEGER,
                        NavigationUnit INTEGER,
                        IsVisualSpeedSyncedWithVoice INTEGER,
                        ManualVisualSpeed REAL,
                        FocusCurtainApertureVertical INTEGER,
                        FocusCurtainApertureHorizontal INTEGER,
                        GuideLineMode INTEGER,
                        GuideLineThickness REAL,
                        GuideLineVerticalPosition REAL,
                        GuideLineCustomColor TEXT,
                        InkPrinterName TEXT,
                        IsAudioEnabled INTEGER DEFAULT 1,
                        DefaultSavePath TEXT,
                        AppTheme TEXT
                    );";
                // From here on, each AddColumnIfMissing call either finds the column already
                // present and does nothing, or adds it. When SQLite adds a column with a DEFAULT,
                // existing rows read that default: an old profile that had no ReadingFontSize
                // column reads 24.0 once the column is added.
                cmdProfiles.ExecuteNonQuery();

                // Migração: adicionar colunas novas (Fontes/Tamanhos + Menor Contraste)
                // SQLite não tem "ADD COLUMN IF NOT EXISTS", então fazemos checagem.
                AddColumnIfMissing("Profiles", "UiFontSizeScale",         "REAL DEFAULT 1.0");
                // Columns that this file's CREATE TABLE already declares are listed here as well.
                // On a fresh database the check finds them and skips them. The calls only matter
                // for files created before these columns existed.
                AddColumnIfMissing("Profiles", "ReadingFontSize",         "REAL DEFAULT 24.0");
                AddColumnIfMissing("Profiles", "MenuVoiceId",             "TEXT");
                AddColumnIfMissing("Profiles", "IsTextRepetitionEnabled", "INTEGER DEFAULT 0");
                AddColumnIfMissing("Profiles", "TextRepetitionCount",     "INTEGER DEFAULT 1");
                AddColumnIfMissing("Profiles", "TextRepetitionGuideWord", "TEXT");
                AddColumnIfMissing("Profiles", "TextRepetitionByWord",    "INTEGER DEFAULT 0");
                AddColumnIfMissing("Profiles", "IsSyllabicReadingEnabled", "INTEGER DEFAULT 0");
                AddColumnIfMissing("Profiles", "SyllableDelay",            "REAL DEFAULT 0.2");
                AddColumnIfMissing("Profiles", "MinSyllablesForSplit",     "INTEGER DEFAULT 3");
                AddColumnIfMissing("Profiles", "IsWordDelayEnabled",       "INTEGER DEFAULT 0");
                AddColumnIfMissing("Profiles", "WordDelay",                "REAL DEFAULT 0");
                AddColumnIfMissing("Profiles", "IsSentenceDelayEnabled",   "INTEGER DEFAULT 0");
                AddColumnIfMissing("Profiles", "SentenceDelay",            "REAL DEFAULT 0");
                AddColumnIfMissing("Profiles", "LineSpacing",              "REAL DEFAULT 1.0");
                AddColumnIfMissing("Profiles", "IsBlockModeEnabled",       "INTEGER DEFAULT 0");
                AddColumnIfMissing("Profiles", "IsWordHighlightEnabled",   "INTEGER DEFAULT 1");
                AddColumnIfMissing("Profiles", "WordsPerLine",             "INTEGER DEFAULT 0");
                AddColumnIfMissing("Profiles", "LinesPerBlock",            "INTEGER DEFAULT 0");
                AddColumnIfMissing("Profiles", "NavigationUnit",           "INTEGER DEFAULT 0");
                AddColumnIfMissing("Profiles", "IsVisualSpeedSyncedWithVoice", "INTEGER DEFAULT 1");
                AddColumnIfMissing("Profiles", "ManualVisualSpeed",            "REAL DEFAULT 1.0");
                AddColumnIfMissing("Profiles", "FocusCurtainApertureVertical",   "INTEGER DEFAULT 30");
                AddColumnIfMissing("Profiles", "FocusCurtainApertureHorizontal", "INTEGER DEFAULT 100");
                AddColumnIfMissing("Profiles", "GuideLineMode",                "INTEGER DEFAULT 0");
                AddColumnIfMissing("Profiles", "GuideLineThickness",           "REAL DEFAULT 3.0");
                AddColumnIfMissing("Profiles", "GuideLineVerticalPosition",    "REAL DEFAULT 0.5");
                AddColumnIfMissing("Profiles", "GuideLineCustomColor",         "TEXT");
                AddColumnIfMissing("Profiles", "InkPrinterName",               "TEXT");
                AddColumnIfMissing("Profiles", "IsAudioEnabled",               "INTEGER DEFAULT 1");
                // Ciclos contraste e filtros de imagem por perfil
                AddColumnIfMissing("Profiles", "ContrastCycleJson",            "TEXT");
                AddColumnIfMissing("Profiles", "ContrastProfileIndex",         "INTEGER DEFAULT 0");
                // The default of -1 matches the lower bound that GetAllProfilesAsync accepts for
                // ImageModeFilterIndex, which allows -1 to 2.
                AddColumnIfMissing("Profiles", "ImageModeFilterIndex",         "INTEGER DEFAULT -1");
                AddColumnIfMissing("Profiles", "ImageContrastProfileIndex",    "INTEGER DEFAULT -1");
                AddColumnIfMissing("Profiles", "WordSpacing",                  "REAL DEFAULT 1.0");
                AddColumnIfMissing("Profiles", "DefaultSavePath",              "TEXT");
                AddColumnIfMissing("Profiles", "AppTheme",                     "TEXT");
                AddColumnIfMissing("Profiles", "BrailleLanguage",              "INTEGER DEFAULT 0");
                // The enum values are stored as plain integers. GetAllProfilesAsync casts them
                // back without checking the range, so any stored integer becomes an enum value.
                AddColumnIfMissing("Profiles", "BrailleDotMode",               "INTEGER DEFAULT 8");
                
                // Marcadores de máscara da Cortina de Foco
                AddColumnIfMissing("Profiles", "FocusCurtainMaskStart",        "REAL DEFAULT -1");
                AddColumnIfMissing("Profiles", "FocusCurtainMaskEnd",          "REAL DEFAULT -1");
                AddColumnIfMissing("Profiles", "IsFocusCurtainEnabled",        "INTEGER DEFAULT 0");

                // Persistência das caixas de palavras (word boxes) — habilita navegação palavra-a-palavra
                // após reabrir uma sessão salva. Coluna retrocompat: documentos antigos sem a coluna
                // continuam funcionando (WordBoxesJson fica NULL e a navegação é pulada).
                AddColumnIfMissing("DocumentPages", "WordBoxesJson", "TEXT");

                // Tabela de sessão — guarda qual perfil está ativo entre execuções
                var cmdSession = _connection!.CreateCommand();
                // ProfileId is the whole primary key. SetActiveProfileIdAsync keeps the table to a
                // single row by deleting everything before it inserts.
                cmdSession.CommandText = @"
                    CREATE TABLE IF NOT EXISTS AppSession (
                        ProfileId INTEGER PRIMARY KEY NOT NULL
                    );";
                cmdSession.ExecuteNonQuery();

                // This flag is reached only when every statement above succeeded.
                // AddColumnIfMissing swallows its own errors, so a failed migration does not stop
                // it from being set.
                _isInitialized = true;
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so construction still completes. The
                // public methods then surface the problem through their own error handling.
                _logger.LogError("[SQLite ERROR] Init Database failed", ex);
            }
        }

        // Garante que a ligação existe e está aberta antes de cada operação
        private void EnsureConnection()
        {
            // The connection is null when the constructor failed before creating it, or after
            // Dispose. Callers catch this exception and log it or return their empty result.
            if (_connection == null)
                throw new InvalidOperationException("Conexão nula.");

            // Reopens the connection when it has been closed, so a closed connection does not make
            // the next command fail.
            if (_connection.State != System.Data.ConnectionState.Open)
                _connection.Open();
        }

        /// <summary>
        /// Upserts a single key/value pair. Saving the same key twice leaves one row holding the
        /// latest value. Errors are logged and not returned to the caller.
        /// </summary>
        public async Task SaveSettingAsync(string key, string value)
        {
            try
            {
                EnsureConnection();
                var cmd = _connection!.CreateCommand();
                // INSERT OR REPLACE uses the primary key on Key, so an existing row for the key is
                // replaced and no duplicate is added.
                cmd.CommandText = "INSERT OR REPLACE INTO Settings (Key, Value) VALUES (@key, @value)";
                cmd.Parameters.Add(new SqliteParameter("@key", key));
                cmd.Parameters.Add(new SqliteParameter("@value", value));
                await cmd.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError($"[SQLite Error] SaveSetting {key}", ex);
            }
        }

        /// <summary>
        /// Returns the stored value, or string.Empty when the key is missing or any error occurs. A
        /// caller therefore cannot tell a missing key from an empty stored value or a failure.
        /// </summary>
        public async Task<string> GetSettingAsync(string key)
        {
            try
            {
                EnsureConnection();
                var cmd = _connection!.CreateCommand();
                cmd.CommandText = "SELECT Value FROM Settings WHERE Key = @key";
                cmd.Parameters.Add(new SqliteParameter("@key", key));
                var result = await cmd.ExecuteScalarAsync();
                // Value is declared NOT NULL, so result is null only when no row matched, and the
                // method then returns the empty string.
                return result?.ToString() ?? string.Empty;
            }
            catch { return string.Empty; }
        }

        // ── Sessão de perfil ──────────────────────────────────────────────

        public async Task<int?> GetActiveProfileIdAsync()
        {
            try
            {
                EnsureConnection();
                var cmd = _connection!.CreateCommand();
                // LIMIT 1 makes the result defined even if the table somehow holds more than one
                // row.
                cmd.CommandText = "SELECT ProfileId FROM AppSession LIMIT 1";
                var result = await cmd.ExecuteScalarAsync();
                // The scalar comes back as a boxed integer and is parsed through its text form. A
                // value that cannot be parsed gives null, the same as an empty table.
                return result != null && int.TryParse(result.ToString(), out int id) ? id : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Makes id the single active profile. The id is not checked against the Profiles table.
        /// </summary>
        public async Task SetActiveProfileIdAsync(int id)
        {
            try
            {
                EnsureConnection();
                var cmd = _connection!.CreateCommand();
                // Both statements run in one command. The DELETE clears any earlier row, so after
                // this call the table holds exactly the new id. If the INSERT fails after the
                // DELETE has run, the table can be left empty.
                cmd.CommandText = "DELETE FROM AppSession; INSERT INTO AppSession (ProfileId) VALUES (@id)";
                cmd.Parameters.Add(new SqliteParameter("@id", id));
                await cmd.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError("[SQLite Error] SetActiveProfileId", ex);
            }
        }

        /// <summary>
        /// Inserts a new profile when profile.Id is 0 and replaces the row with the same Id
        /// otherwise. For a new profile, the generated id is written back into the passed object.
        /// Errors are logged and not rethrown, so after a failed insert profile.Id stays 0.
        /// </summary>
        public async Task SaveProfileAsync(UserProfile profile)
        {
            try
            {
                EnsureConnection();

                var cmd = _connection!.CreateCommand();
                // The column list and the VALUES list must stay in the same order and have the
                // same length. Every @name placeholder needs a matching parameter added below, or
                // the command fails. Some of these columns exist only after the migrations in
                // InitializeDatabase.
                cmd.CommandText = @"
                    INSERT OR REPLACE INTO Profiles (
                        Id, Name, Type, IsFactoryPreset, 
                        TtsSpeed, TtsVoiceId, OcrLanguage, 
                        AutoStartTtsAfterScan, AutoSendToBrailleAfterScan, DefaultPrinterName,
                        IsReferenceLineEnabled, ReferenceLineThickness,
                        FocusCurtainMode, IsFocusCurtainEnabled, FocusCurtainY, FocusCurtainGapHeight, FocusCurtainX,
                        FocusCurtainGapWidth, FocusCurtainOpacity,
                        UiFontSizeScale, ReadingFontSize,
                        FontFamily, IsLineReadingEnabled, HighlightOutlineColor, HighlightTextColor,
                        MenuVoiceId, IsTextRepetitionEnabled, TextRepetitionCount, TextRepetitionGuideWord, TextRepetitionByWord,
                        IsSyllabicReadingEnabled, SyllableDelay, MinSyllablesForSplit, 
                        IsWordDelayEnabled, WordDelay, IsSentenceDelayEnabled, SentenceDelay,
                        LineSpacing, IsBlockModeEnabled, WordsPerLine, LinesPerBlock, IsWordHighlightEnabled,
                        NavigationUnit, IsVisualSpeedSyncedWithVoice, ManualVisualSpeed,
                        FocusCurtainApertureVertical, FocusCurtainApertureHorizontal,
                        GuideLineMode, GuideLineThickness, GuideLineVerticalPosition, GuideLineCustomColor,
                        InkPrinterName, IsAudioEnabled,
                        ContrastCycleJson, ContrastProfileIndex, WordSpacing,
                        DefaultSavePath, AppTheme, ImageModeFilterIndex, ImageContrastProfileIndex,
                        BrailleLanguage, BrailleDotMode,
                        FocusCurtainMaskStart, FocusCurtainMaskEnd
                    ) VALUES (
                        @Id, @Name, @Type, @IsFactoryPreset, 
                        @TtsSpeed, @TtsVoiceId, @OcrLanguage, 
                        @AutoStartTtsAfterScan, @AutoSendToBrailleAfterScan, @DefaultPrinterName,
                        @IsReferenceLineEnabled, @ReferenceLineThickness,
                        @FocusCurtainMode, @IsFocusCurtainEnabled, @FocusCurtainY, @FocusCurtainGapHeight, @FocusCurtainX,
                        @FocusCurtainGapWidth, @FocusCurtainOpacity,
                        @UiFontSizeScale, @ReadingFontSize,
                        @FontFamily, @IsLineReadingEnabled, @HighlightOutlineColor, @HighlightTextColor,
                        @MenuVoiceId, @IsTextRepetitionEnabled, @TextRepetitionCount, @TextRepetitionGuideWord, @TextRepetitionByWord,
                        @IsSyllabicReadingEnabled, @SyllableDelay, @MinSyllablesForSplit, 
                        @IsWordDelayEnabled, @WordDelay, @IsSentenceDelayEnabled, @SentenceDelay,
                        @LineSpacing, @IsBlockModeEnabled, @WordsPerLine, @LinesPerBlock, @IsWordHighlightEnabled,
                        @NavigationUnit, @IsVisualSpeedSyncedWithVoice, @ManualVisualSpeed,
                        @FocusCurtainApertureVertical, @FocusCurtainApertureHorizontal,
                        @GuideLineMode, @GuideLineThickness, @GuideLineVerticalPosition, @GuideLineCustomColor,
                        @InkPrinterName, @IsAudioEnabled,
                        @ContrastCycleJson, @ContrastProfileIndex, @WordSpacing,
                        @DefaultSavePath, @AppTheme, @ImageModeFilterIndex, @ImageContrastProfileIndex,
                        @BrailleLanguage, @BrailleDotMode,
                        @FocusCurtainMaskStart, @FocusCurtainMaskEnd
                    )";

                // An Id of 0 marks a profile that is not yet in the database. Binding NULL to the
                // INTEGER PRIMARY KEY makes SQLite choose the next id. If 4 is the largest id ever
                // used, the new row gets 5.
                if (profile.Id == 0)
                {
                    cmd.Parameters.Add(new SqliteParameter("@Id", System.DBNull.Value)); // Autoincrement
                }
                else
                {
                    // A nonzero Id makes INSERT OR REPLACE overwrite that row. If no row has this
                    // id, a row is inserted with it.
                    cmd.Parameters.Add(new SqliteParameter("@Id", profile.Id));
                }
                
                cmd.Parameters.Add(new SqliteParameter("@Name", profile.Name));
                // The enum is stored as its integer value. GetAllProfilesAsync casts it back to
                // ProfileType.
                cmd.Parameters.Add(new SqliteParameter("@Type", (int)profile.Type));
                // Booleans are stored as 1 or 0. The reader treats only the value 1 as true.
                cmd.Parameters.Add(new SqliteParameter("@IsFactoryPreset", profile.IsFactoryPreset ? 1 : 0));
                
                cmd.Parameters.Add(new SqliteParameter("@TtsSpeed", profile.TtsSpeed));
                // Nullable text is bound as DBNull so the column stores SQL NULL. The reader turns
                // NULL back into null for these properties.
                cmd.Parameters.Add(new SqliteParameter("@TtsVoiceId", profile.TtsVoiceId ?? (object)System.DBNull.Value));
                cmd.Parameters.Add(new SqliteParameter("@OcrLanguage", profile.OcrLanguage));
                cmd.Parameters.Add(new SqliteParameter("@AutoStartTtsAfterScan", profile.AutoStartTtsAfterScan ? 1 : 0));
                cmd.Parameters.Add(new SqliteParameter("@AutoSendToBrailleAfterScan", profile.AutoSendToBrailleAfterScan ? 1 : 0));
                // DefaultPrinterName follows the same rule: a null value is stored as NULL and
                // read back as null.
                cmd.Parameters.Add(new SqliteParameter("@DefaultPrinterName", profile.DefaultPrinterName ?? (object)System.DBNull.Value));

                cmd.Parameters.Add(new SqliteParameter("@IsReferenceLineEnabled", profile.IsReferenceLineEnabled ? 1 : 0));
                cmd.Parameters.Add(new SqliteParameter("@ReferenceLineThickness", profile.ReferenceLineThickness));
                cmd.Parameters.Add(new SqliteParameter("@FocusCurtainMode", profile.FocusCurtainMode));
                cmd.Parameters.Add(new SqliteParameter("@IsFocusCurtainEnabled", profile.IsFocusCurtainEnabled ? 1 : 0));
                cmd.Parameters.Add(new SqliteParameter("@FocusCurtainY", profile.FocusCurtainY));
                cmd.Parameters.Add(new SqliteParameter("@FocusCurtainGapHeight", profile.FocusCurtainGapHeight));
                cmd.Parameters.Add(new SqliteParameter("@FocusCurtainX", profile.FocusCurtainX));
                cmd.Parameters.Add(new SqliteParameter("@FocusCurtainGapWidth", profile.FocusCurtainGapWidth));
                // The mask markers are written exactly as they are held. When the columns are NULL
                // or cannot be read, the reader restores them as -1.
                cmd.Parameters.Add(new SqliteParameter("@FocusCurtainMaskStart", profile.FocusCurtainMaskStart));
                cmd.Parameters.Add(new SqliteParameter("@FocusCurtainMaskEnd", profile.FocusCurtainMaskEnd));

                cmd.Parameters.Add(new SqliteParameter("@FocusCurtainOpacity", profile.FocusCurtainOpacity)); // sem cast float
                cmd.Parameters.Add(new SqliteParameter("@UiFontSizeScale", profile.UiFontSizeScale));
                cmd.Parameters.Add(new SqliteParameter("@ReadingFontSize", profile.ReadingFontSize));
                cmd.Parameters.Add(new SqliteParameter("@FontFamily", profile.FontFamily));
                cmd.Parameters.Add(new SqliteParameter("@IsLineReadingEnabled", profile.IsLineReadingEnabled ? 1 : 0));
                cmd.Parameters.Add(new SqliteParameter("@HighlightOutlineColor", profile.HighlightOutlineColor));
                cmd.Parameters.Add(new SqliteParameter("@HighlightTextColor", profile.HighlightTextColor));
                // A null MenuVoiceId is stored as NULL, and the reader restores it as null.
                cmd.Parameters.Add(new SqliteParameter("@MenuVoiceId", profile.MenuVoiceId ?? (object)System.DBNull.Value));
                
                cmd.Parameters.Add(new SqliteParameter("@IsTextRepetitionEnabled", profile.IsTextRepetitionEnabled ? 1 : 0));
                cmd.Parameters.Add(new SqliteParameter("@TextRepetitionCount", profile.TextRepetitionCount));
                // A null guide word is stored as NULL, and the reader restores it as null.
                cmd.Parameters.Add(new SqliteParameter("@TextRepetitionGuideWord", profile.TextRepetitionGuideWord ?? (object)System.DBNull.Value));
                cmd.Parameters.Add(new SqliteParameter("@TextRepetitionByWord", profile.TextRepetitionByWord ? 1 : 0));
                
                cmd.Parameters.Add(new SqliteParameter("@IsSyllabicReadingEnabled", profile.IsSyllabicReadingEnabled ? 1 : 0));
                cmd.Parameters.Add(new SqliteParameter("@SyllableDelay", profile.SyllableDelay));
                cmd.Parameters.Add(new SqliteParameter("@MinSyllablesForSplit", profile.MinSyllablesForSplit));
                cmd.Parameters.Add(new SqliteParameter("@IsWordDelayEnabled", profile.IsWordDelayEnabled ? 1 : 0));
                cmd.Parameters.Add(new SqliteParameter("@WordDelay", profile.WordDelay));
                cmd.Parameters.Add(new SqliteParameter("@IsSentenceDelayEnabled", profile.IsSentenceDelayEnabled ? 1 : 0));
                cmd.Parameters.Add(new SqliteParameter("@SentenceDelay", profile.SentenceDelay));
                
                cmd.Parameters.Add(new SqliteParameter("@LineSpacing", profile.LineSpacing));
                cmd.Parameters.Add(new SqliteParameter("@IsBlockModeEnabled", profile.IsBlockModeEnabled ? 1 : 0));
                cmd.Parameters.Add(new SqliteParameter("@IsWordHighlightEnabled", profile.IsWordHighlightEnabled ? 1 : 0));
                cmd.Parameters.Add(new SqliteParameter("@WordsPerLine", profile.WordsPerLine));
                cmd.Parameters.Add(new SqliteParameter("@LinesPerBlock", profile.LinesPerBlock));
                // NavigationUnit is stored as the integer value of its enum and cast back on read.
                cmd.Parameters.Add(new SqliteParameter("@NavigationUnit", (int)profile.NavigationUnit));
                cmd.Parameters.Add(new SqliteParameter("@IsVisualSpeedSyncedWithVoice", profile.IsVisualSpeedSyncedWithVoice ? 1 : 0));
                cmd.Parameters.Add(new SqliteParameter("@ManualVisualSpeed", profile.ManualVisualSpeed));
                
                cmd.Parameters.Add(new SqliteParameter("@FocusCurtainApertureVertical", 30));
                cmd.Parameters.Add(new SqliteParameter("@FocusCurtainApertureHorizontal", 100));

                cmd.Parameters.Add(new SqliteParameter("@GuideLineMode", profile.GuideLineMode));
                cmd.Parameters.Add(new SqliteParameter("@GuideLineThickness", profile.GuideLineThickness));
                cmd.Parameters.Add(new SqliteParameter("@GuideLineVerticalPosition", profile.GuideLineVerticalPosition));
                // An empty or null color is stored as NULL. The reader turns NULL into
                // string.Empty, so an empty color reads back as empty.
                cmd.Parameters.Add(new SqliteParameter("@GuideLineCustomColor", !string.IsNullOrEmpty(profile.GuideLineColor) ? profile.GuideLineColor : System.DBNull.Value));
                cmd.Parameters.Add(new SqliteParameter("@InkPrinterName", profile.InkPrinterName ?? (object)System.DBNull.Value));
                // IsAudioEnabled is stored as 1 or 0. The reader treats a NULL in this column as
                // enabled.
                cmd.Parameters.Add(new SqliteParameter("@IsAudioEnabled", profile.IsAudioEnabled ? 1 : 0));

                // Serializa ciclo de contraste como JSON dentro de celula SQL.
                // Se ContrastCycle for null grava uma lista vazia; se a serializacao falhar grava NULL
                // e o reader mantém os defaults do Profile.
                string? contrastCycleJson;
                try
                {
                    // A null ContrastCycle is stored as an empty JSON array. The reader ignores an
                    // empty list, so that profile reads back with the cycle of a new UserProfile.
                    // Deserialization uses the same generated type info from SettingsJsonContext,
                    // so the stored shape matches on both sides.
                    contrastCycleJson = System.Text.Json.JsonSerializer.Serialize(profile.ContrastCycle ?? new System.Collections.Generic.List<ColorContrastPreset>(), ZendeRio.Infrastructure.Services.SettingsJsonContext.Default.ListColorContrastPreset);
                }
                catch (System.Exception jsonEx)
                {
                    _logger.LogError("[SQLite Error] Falha a serializar ContrastCycle — gravado NULL.", jsonEx);
                    contrastCycleJson = null;
                }
                // A failed serialization leaves contrastCycleJson null, and this line then stores
                // NULL.
                cmd.Parameters.Add(new SqliteParameter("@ContrastCycleJson", contrastCycleJson ?? (object)System.DBNull.Value));
                // The index is saved as it is. On read it is accepted only if it falls inside the
                // cycle that was read back.
                cmd.Parameters.Add(new SqliteParameter("@ContrastProfileIndex", profile.ContrastProfileIndex));
                cmd.Parameters.Add(new SqliteParameter("@WordSpacing", profile.WordSpacing));
                // An empty save path is stored as NULL. On read, NULL leaves the property at the
                // UserProfile default.
                cmd.Parameters.Add(new SqliteParameter("@DefaultSavePath", !string.IsNullOrEmpty(profile.DefaultSavePath) ? profile.DefaultSavePath : System.DBNull.Value));
                // AppTheme uses the same rule as DefaultSavePath: an empty value is stored as
                // NULL, and NULL leaves the default in place on read.
                cmd.Parameters.Add(new SqliteParameter("@AppTheme", !string.IsNullOrEmpty(profile.AppTheme) ? profile.AppTheme : System.DBNull.Value));
                cmd.Parameters.Add(new SqliteParameter("@ImageModeFilterIndex", profile.ImageModeFilterIndex));
                cmd.Parameters.Add(new SqliteParameter("@ImageContrastProfileIndex", profile.ImageContrastProfileIndex));
                cmd.Parameters.Add(new SqliteParameter("@BrailleLanguage", (int)profile.BrailleLanguage));
                cmd.Parameters.Add(new SqliteParameter("@BrailleDotMode", (int)profile.BrailleDotMode));
                
                // This runs before the id is read back, so last_insert_rowid below reflects this
                // insert.
                await cmd.ExecuteNonQueryAsync();

                // Se foi inserido (e passamos Id=0), atualiza Id do objeto passado recuperando o Last Insert Rowid
                if (profile.Id == 0)
                {
                    // last_insert_rowid belongs to the connection. It returns the row just
                    // inserted because the same shared connection ran the INSERT.
                    var lastIdCmd = _connection!.CreateCommand();
                    lastIdCmd.CommandText = "SELECT last_insert_rowid()";
                    // SQLite returns the rowid as a long. Convert.ToInt32 narrows it to the int
                    // type of profile.Id.
                    profile.Id = System.Convert.ToInt32(await lastIdCmd.ExecuteScalarAsync());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("[SQLite Error] SaveProfile", ex);
            }
        }

        /// <summary>
        /// Reads every profile ordered by name and maps each row into a UserProfile. The fixed
        /// columns are read in the object initializer, and columns added by later migrations are
        /// read in their own guarded blocks. An exception in the initializer, for example GetString
        /// on a NULL value in a column the initializer reads without an IsDBNull check, ends the
        /// loop, and the method returns the profiles read up to that point.
        /// </summary>
        public async Task<IEnumerable<UserProfile>> GetAllProfilesAsync()
        {
            var profiles = new List<UserProfile>();
            try
            {
                EnsureConnection();
                var cmd = _connection!.CreateCommand();
                // Profiles come back sorted by Name in ascending order. SQLite's default collation
                // compares the names by their binary text values.
                cmd.CommandText = "SELECT * FROM Profiles ORDER BY Name ASC";
                // The reader is disposed when the method exits, including when the outer catch
                // runs.
                using var reader = await cmd.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    // Some columns here use IsDBNull guards with different fallbacks.
                    // IsWordHighlightEnabled and IsAudioEnabled treat NULL as true.
                    // IsFocusCurtainEnabled and TextRepetitionByWord treat NULL as false.
                    // GuideLineMode treats NULL as 0, and GuideLineCustomColor treats NULL as an
                    // empty string.
                    var p = new UserProfile
                    {
                        Id = reader.GetInt32(reader.GetOrdinal("Id")),
                        Name = reader.GetString(reader.GetOrdinal("Name")),
                        Type = (Core.Enums.ProfileType)reader.GetInt32(reader.GetOrdinal("Type")),
                        IsFactoryPreset = reader.GetInt32(reader.GetOrdinal("IsFactoryPreset")) == 1,
                        
                        TtsSpeed = reader.GetDouble(reader.GetOrdinal("TtsSpeed")),
                        TtsVoiceId = reader.IsDBNull(reader.GetOrdinal("TtsVoiceId")) ? null : reader.GetString(reader.GetOrdinal("TtsVoiceId")),
                        OcrLanguage = reader.GetString(reader.GetOrdinal("OcrLanguage")),
                        AutoStartTtsAfterScan = reader.GetInt32(reader.GetOrdinal("AutoStartTtsAfterScan")) == 1,
                        AutoSendToBrailleAfterScan = reader.GetInt32(reader.GetOrdinal("AutoSendToBrailleAfterScan")) == 1,
                        DefaultPrinterName = reader.IsDBNull(reader.GetOrdinal("DefaultPrinterName")) ? null : reader.GetString(reader.GetOrdinal("DefaultPrinterName")),
                        
                        IsReferenceLineEnabled = reader.GetInt32(reader.GetOrdinal("IsReferenceLineEnabled")) == 1,
                        ReferenceLineThickness = reader.GetDouble(reader.GetOrdinal("ReferenceLineThickness")),
                        FocusCurtainMode = reader.GetInt32(reader.GetOrdinal("FocusCurtainMode")),
                        IsFocusCurtainEnabled = !reader.IsDBNull(reader.GetOrdinal("IsFocusCurtainEnabled")) && reader.GetInt32(reader.GetOrdinal("IsFocusCurtainEnabled")) == 1,
                        FocusCurtainY = reader.GetDouble(reader.GetOrdinal("FocusCurtainY")),
                        FocusCurtainGapHeight = reader.GetDouble(reader.GetOrdinal("FocusCurtainGapHeight")),
                        FocusCurtainX = reader.GetDouble(reader.GetOrdinal("FocusCurtainX")),
                        FocusCurtainGapWidth = reader.GetDouble(reader.GetOrdinal("FocusCurtainGapWidth")),
                        FocusCurtainOpacity = reader.GetDouble(reader.GetOrdinal("FocusCurtainOpacity")),
                        UiFontSizeScale = reader.GetDouble(reader.GetOrdinal("UiFontSizeScale")),
                        ReadingFontSize = reader.GetDouble(reader.GetOrdinal("ReadingFontSize")),
                        FontFamily = reader.GetString(reader.GetOrdinal("FontFamily")),
                        IsLineReadingEnabled = reader.GetInt32(reader.GetOrdinal("IsLineReadingEnabled")) == 1,
                        HighlightOutlineColor = reader.GetString(reader.GetOrdinal("HighlightOutlineColor")),
                        HighlightTextColor = reader.GetString(reader.GetOrdinal("HighlightTextColor")),
                        MenuVoiceId = reader.IsDBNull(reader.GetOrdinal("MenuVoiceId")) ? null : reader.GetString(reader.GetOrdinal("MenuVoiceId")),
                        IsTextRepetitionEnabled = reader.GetInt32(reader.GetOrdinal("IsTextRepetitionEnabled")) == 1,
                        TextRepetitionCount = reader.GetInt32(reader.GetOrdinal("TextRepetitionCount")),
                        TextRepetitionGuideWord = reader.IsDBNull(reader.GetOrdinal("TextRepetitionGuideWord")) ? null : reader.GetString(reader.GetOrdinal("TextRepetitionGuideWord")),
                        TextRepetitionByWord = !reader.IsDBNull(reader.GetOrdinal("TextRepetitionByWord")) && reader.GetInt32(reader.GetOrdinal("TextRepetitionByWord")) == 1,
                        IsSyllabicReadingEnabled = reader.GetInt32(reader.GetOrdinal("IsSyllabicReadingEnabled")) == 1,
                        SyllableDelay = reader.GetDouble(reader.GetOrdinal("SyllableDelay")),
                        MinSyllablesForSplit = reader.GetInt32(reader.GetOrdinal("MinSyllablesForSplit")),
                        IsWordDelayEnabled = reader.GetInt32(reader.GetOrdinal("IsWordDelayEnabled")) == 1,
                        WordDelay = reader.GetDouble(reader.GetOrdinal("WordDelay")),
                        IsSentenceDelayEnabled = reader.GetInt32(reader.GetOrdinal("IsSentenceDelayEnabled")) == 1,
                        SentenceDelay = reader.GetDouble(reader.GetOrdinal("SentenceDelay")),
                        LineSpacing = reader.GetDouble(reader.GetOrdinal("LineSpacing")),
                        IsBlockModeEnabled = reader.GetInt32(reader.GetOrdinal("IsBlockModeEnabled")) == 1,
                        IsWordHighlightEnabled = reader.IsDBNull(reader.GetOrdinal("IsWordHighlightEnabled")) || reader.GetInt32(reader.GetOrdinal("IsWordHighlightEnabled")) == 1,
                        WordsPerLine = reader.GetInt32(reader.GetOrdinal("WordsPerLine")),
                        LinesPerBlock = reader.GetInt32(reader.GetOrdinal("LinesPerBlock")),
                        NavigationUnit = (Core.Enums.NavigationUnit)reader.GetInt32(reader.GetOrdinal("NavigationUnit")),
                        IsVisualSpeedSyncedWithVoice = reader.GetInt32(reader.GetOrdinal("IsVisualSpeedSyncedWithVoice")) == 1,
                        ManualVisualSpeed = reader.GetDouble(reader.GetOrdinal("ManualVisualSpeed")),
                        
                        GuideLineMode = reader.IsDBNull(reader.GetOrdinal("GuideLineMode")) ? 0 : reader.GetInt32(reader.GetOrdinal("GuideLineMode")),
                        GuideLineThickness = reader.GetDouble(reader.GetOrdinal("GuideLineThickness")),
                        GuideLineVerticalPosition = reader.GetDouble(reader.GetOrdinal("GuideLineVerticalPosition")),
                        GuideLineColor = reader.IsDBNull(reader.GetOrdinal("GuideLineCustomColor")) ? string.Empty : reader.GetString(reader.GetOrdinal("GuideLineCustomColor")),
                        InkPrinterName = reader.IsDBNull(reader.GetOrdinal("InkPrinterName")) ? null : reader.GetString(reader.GetOrdinal("InkPrinterName")),
                        IsAudioEnabled = reader.IsDBNull(reader.GetOrdinal("IsAudioEnabled")) || reader.GetInt32(reader.GetOrdinal("IsAudioEnabled")) == 1
                    };

                    // Normaliza as frações da Cortina de Foco lidas do DB.
                    p.NormalizeFocusCurtainFractions();

                    // Marcadores de máscara: ler em bloco separado com try/catch porque colunas
                    // foram adicionadas em migracao posterior — perfis antigos no DB nao tem.
                    try
                    {
                        // GetOrdinal throws when the column is missing from the result set. The
                        // catch below then sets both markers to -1.
                        int startOrd = reader.GetOrdinal("FocusCurtainMaskStart");
                        int endOrd = reader.GetOrdinal("FocusCurtainMaskEnd");
                        // A NULL marker is read as -1.0, the same value the migration default and
                        // the catch block use.
                        p.FocusCurtainMaskStart = reader.IsDBNull(startOrd) ? -1.0 : reader.GetDouble(startOrd);
                        p.FocusCurtainMaskEnd = reader.IsDBNull(endOrd) ? -1.0 : reader.GetDouble(endOrd);
                    }
                    catch
                    {
                        p.FocusCurtainMaskStart = -1;
                        p.FocusCurtainMaskEnd = -1;
                    }

                    // This runs after both markers have been set, whether from the database or
                    // from the -1 fallback, so it sees their final loaded values.
                    p.MigrateCurtainMasksIfNeeded();

                    // The blocks from here down read optional columns. Each one leaves the
                    // property at its UserProfile default when the column is NULL, missing or
                    // unreadable, and a failure in one block does not affect the others.
                    try
                    {
                        // A non-NULL value replaces the default. Because SaveProfileAsync stores
                        // an empty path as NULL, an empty path is never restored here.
                        int dspOrd = reader.GetOrdinal("DefaultSavePath");
                        if (!reader.IsDBNull(dspOrd))
                        {
                            p.DefaultSavePath = reader.GetString(dspOrd);
                        }
                    }
                    catch { /* coluna ausente em DBs pre-migracao — mantem default */ }

                    try
                    {
                        int atOrd = reader.GetOrdinal("AppTheme");
                        if (!reader.IsDBNull(atOrd))
                        {
                            p.AppTheme = reader.GetString(atOrd);
                        }
                    }
                    catch { }

                    // A NULL WordSpacing keeps the UserProfile default. Older rows instead read
                    // the migration default of 1.0 from the column itself.
                    try
                    {
                        int wsOrd = reader.GetOrdinal("WordSpacing");
                        if (!reader.IsDBNull(wsOrd))
                        {
                            p.WordSpacing = reader.GetDouble(wsOrd);
                        }
                    }
                    catch { }

                    try
                    {
                        // The cast is not range-checked, so an unknown stored integer still
                        // becomes a BrailleLanguage value.
                        int blOrd = reader.GetOrdinal("BrailleLanguage");
                        if (!reader.IsDBNull(blOrd))
                        {
                            p.BrailleLanguage = (Core.Enums.BrailleLanguage)reader.GetInt32(blOrd);
                        }
                    }
                    catch { }

                    try
                    {
                        // The cast is not range-checked either. The migration default for older
                        // rows is 8.
                        int bdOrd = reader.GetOrdinal("BrailleDotMode");
                        if (!reader.IsDBNull(bdOrd))
                        {
                            p.BrailleDotMode = (Core.Enums.BrailleDotMode)reader.GetInt32(bdOrd);
                        }
                    }
                    catch { }

                    // Desserializa ciclo de contraste. Se o JSON
                    // estiver corrompido ou ausente, mantém defaults do Profile().
                    try
                    {
                        // The cycle must be read before ContrastProfileIndex, because the index
                        // check below measures it against this list.
                        int ccOrd = reader.GetOrdinal("ContrastCycleJson");
                        if (!reader.IsDBNull(ccOrd))
                        {
                            string json = reader.GetString(ccOrd);
                            // Blank text and an empty array both keep the default cycle, because
                            // the list is assigned only when it is non-null and has at least one
                            // item.
                            if (!string.IsNullOrWhiteSpace(json))
                            {
                                var cycle = System.Text.Json.JsonSerializer.Deserialize(json, ZendeRio.Infrastructure.Services.SettingsJsonContext.Default.ListColorContrastPreset);
                                if (cycle is not null && cycle.Count > 0)
                                {
                                    p.ContrastCycle = cycle;
                                }
                            }
                        }
                    }
                    catch (System.Exception jsonEx)
                    {
                        // Malformed JSON is logged, and the profile keeps its default cycle.
                        // Reading carries on with the next column.
                        _logger.LogError("[SQLite] Falha a desserializar ContrastCycle — usando defaults.", jsonEx);
                    }

                    try
                    {
                        // The index is checked against the cycle now on the profile, whether it
                        // came from the database or is the default.
                        int cpOrd = reader.GetOrdinal("ContrastProfileIndex");
                        if (!reader.IsDBNull(cpOrd))
                        {
                            int idx = reader.GetInt32(cpOrd);
                            // With a cycle of 3 presets, for example, stored values 0 to 2 are
                            // accepted, while 3 or -1 are ignored and the default index stays in
                            // place.
                            if (idx >= 0 && idx < (p.ContrastCycle?.Count ?? 0))
                            {
                                p.ContrastProfileIndex = idx;
                            }
                        }
                    }
                    catch { }

                    try
                    {
                        int mfOrd = reader.GetOrdinal("ImageModeFilterIndex");
                        if (!reader.IsDBNull(mfOrd))
                        {
                            int idx = reader.GetInt32(mfOrd);
                            // Only values from -1 to 2 are accepted. A stored 3, for example, is
                            // ignored and the default stays.
                            if (idx >= -1 && idx <= 2)
                            {
                                p.ImageModeFilterIndex = idx;
                            }
                        }
                    }
                    catch { }

                    try
                    {
                        int icpOrd = reader.GetOrdinal("ImageContrastProfileIndex");
                        if (!reader.IsDBNull(icpOrd))
                        {
                            // This value is assigned without a range check, unlike the two indexes
                            // above.
                            p.ImageContrastProfileIndex = reader.GetInt32(icpOrd);
                        }
                    }
                    catch { }

                    // This runs after the contrast cycle, the contrast index and both image
                    // indexes have been assigned, so it sees the values loaded from this row.
                    p.ResolveImageContrastIfNeeded();

                    profiles.Add(p);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("[SQLite Error] GetAllProfiles", ex);
            }
            // The list may be empty or partial when the read failed. The caller gets no sign that
            // an error happened apart from the log entry.
            return profiles;
        }

        /// <summary>
        /// Deletes only user-made profiles. For a factory preset, or an id that does not exist, the
        /// DELETE matches no row and the call finishes silently.
        /// </summary>
        public async Task DeleteProfileAsync(int id)
        {
            try
            {
                EnsureConnection();
                var cmd = _connection!.CreateCommand();
                // The IsFactoryPreset = 0 condition is what keeps preset rows from being deleted
                // through this method.
                cmd.CommandText = "DELETE FROM Profiles WHERE Id = @id AND IsFactoryPreset = 0";
                cmd.Parameters.Add(new SqliteParameter("@id", id));
                await cmd.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError("[SQLite Error] DeleteProfile", ex);
            }
        }

        /// <summary>
        /// Upserts the document row and then each of its pages. Pages that are not in
        /// document.Pages are left as they are in the database. Unlike the other methods, failures
        /// are rethrown after logging. There is no transaction, so the document row can be saved
        /// even when a later page write fails.
        /// </summary>
        public async Task SaveDocumentAsync(ScannedDocument document)
        {
            try
            {
                EnsureConnection();
                var cmd = _connection!.CreateCommand();
                cmd.CommandText = @"
                    INSERT OR REPLACE INTO Documents 
                    (Id, Title, ScanDate, RecognizedText, OriginalImagePath, AudioFilePath, IsProcessed) 
                    VALUES 
                    (@Id, @Title, @ScanDate, @RecognizedText, @OriginalImagePath, @AudioFilePath, @IsProcessed)";

                // The Guid is stored in its default text form. GetDocumentAsync and the delete and
                // clear methods bind their ids with the same ToString, so the text comparison
                // matches.
                cmd.Parameters.Add(new SqliteParameter("@Id", document.Id.ToString()));
                // A null title is stored as "Sem Título", the same text MapScannedDocument uses
                // for a NULL title.
                cmd.Parameters.Add(new SqliteParameter("@Title", document.Title ?? "Sem Título"));
                // The "o" round-trip format keeps the full precision and the time zone
                // information. The strings sort as text in time order as long as they share the
                // same zone suffix, which ORDER BY ScanDate relies on.
                cmd.Parameters.Add(new SqliteParameter("@ScanDate", document.ScanDate.ToString("o")));
                cmd.Parameters.Add(new SqliteParameter("@RecognizedText", document.RecognizedText ?? (object)System.DBNull.Value));
                cmd.Parameters.Add(new SqliteParameter("@OriginalImagePath", document.OriginalImagePath ?? (object)System.DBNull.Value));
                cmd.Parameters.Add(new SqliteParameter("@AudioFilePath", document.AudioFilePath ?? (object)System.DBNull.Value));
                cmd.Parameters.Add(new SqliteParameter("@IsProcessed", document.IsProcessed ? 1 : 0));

                await cmd.ExecuteNonQueryAsync();

                // Salva páginas
                if (document.Pages != null && document.Pages.Count > 0)
                {
                    // Each page becomes its own INSERT OR REPLACE keyed by the page Id. Saving the
                    // document again overwrites its existing page rows and does not duplicate
                    // them.
                    foreach (var page in document.Pages)
                    {
                        var cmdPage = _connection!.CreateCommand();
                        cmdPage.CommandText = @"
                            INSERT OR REPLACE INTO DocumentPages
                            (Id, DocumentId, PageNumber, ImagePath, PageText, AudioFilePath, WordBoxesJson)
                            VALUES
                            (@Id, @DocumentId, @PageNumber, @ImagePath, @PageText, @AudioFilePath, @WordBoxesJson)";

                        // Serializa os word boxes a partir da NavigationStructure.
                        // Se não houver boxes (ou a serialização falhar), WordBoxesJson fica null
                        // e a navegação por palavra ficará inativa após reabertura.
                        string? wordBoxesJson = null;
                        try
                        {
                            // Only a non-empty set of boxes is serialized. With zero boxes the
                            // column is stored as NULL, just as it is when serialization fails.
                            var boxes = WordBoxPersistence.Extract(page.NavigationStructure);
                            if (boxes.Count > 0)
                            {
                                wordBoxesJson = System.Text.Json.JsonSerializer.Serialize(boxes, ZendeRio.Infrastructure.Services.SettingsJsonContext.Default.ListPersistedWordBox);
                            }
                        }
                        catch (System.Exception jsonEx)
                        {
                            _logger.LogError("[SQLite] Falha a serializar WordBoxes — gravado NULL.", jsonEx);
                        }

                        cmdPage.Parameters.Add(new SqliteParameter("@Id", page.Id.ToString()));
                        // The page is linked through the parent document's Id, not through a
                        // DocumentId held by the page, so every saved page belongs to this
                        // document.
                        cmdPage.Parameters.Add(new SqliteParameter("@DocumentId", document.Id.ToString()));
                        cmdPage.Parameters.Add(new SqliteParameter("@PageNumber", page.PageNumber));
                        cmdPage.Parameters.Add(new SqliteParameter("@ImagePath", page.ImagePath ?? (object)System.DBNull.Value));
                        cmdPage.Parameters.Add(new SqliteParameter("@PageText", page.PageText ?? (object)System.DBNull.Value));
                        cmdPage.Parameters.Add(new SqliteParameter("@AudioFilePath", page.AudioFilePath ?? (object)System.DBNull.Value));
                        cmdPage.Parameters.Add(new SqliteParameter("@WordBoxesJson", wordBoxesJson ?? (object)System.DBNull.Value));

                        await cmdPage.ExecuteNonQueryAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("[SQLite Error] SaveDocument", ex);
                // Rethrowing lets the caller notice that the save failed. All the other methods in
                // this class swallow their errors.
                throw; // Rethrow para notificar UI se falhar salvar documento principal
            }
        }

        /// <summary>
        /// Deletes a document's image and audio files from disk and then its page and document
        /// rows. Any exception, including an error deleting a file, is logged, and the remaining
        /// steps are skipped. A locked file therefore leaves the database rows in place.
        /// </summary>
        public async Task DeleteDocumentAsync(Guid id)
        {
            try
            {
                EnsureConnection();

                // 1. Pega documento pra deletar arquivos físicos
                var doc = await GetDocumentAsync(id);
                // GetDocumentAsync returns null when the id is unknown or the read fails. Files
                // are then skipped, and the DELETE statements below match nothing.
                if (doc != null)
                {
                    // The existence checks let a file that was already removed pass without an
                    // error. Only files that are present are deleted.
                    if (!string.IsNullOrEmpty(doc.OriginalImagePath) && File.Exists(doc.OriginalImagePath))
                        File.Delete(doc.OriginalImagePath);

                    if (!string.IsNullOrEmpty(doc.AudioFilePath) && File.Exists(doc.AudioFilePath))
                        File.Delete(doc.AudioFilePath);

                    if (doc.Pages != null)
                    {
                        foreach (var page in doc.Pages)
                        {
                            // Each page can have its own image and audio file. These are deleted
                            // one page at a time, in the order the pages were loaded.
                            if (!string.IsNullOrEmpty(page.ImagePath) && File.Exists(page.ImagePath))
                                File.Delete(page.ImagePath);

                            if (!string.IsNullOrEmpty(page.AudioFilePath) && File.Exists(page.AudioFilePath))
                                File.Delete(page.AudioFilePath);
                        }
                    }
                }

                // 2. Deleta no banco
                var cmdPage = _connection!.CreateCommand();
                // Page rows are removed before the document row, so no page row is left pointing
                // at a document that has already been deleted.
                cmdPage.CommandText = "DELETE FROM DocumentPages WHERE DocumentId = @id";
                cmdPage.Parameters.Add(new SqliteParameter("@id", id.ToString()));
                await cmdPage.ExecuteNonQueryAsync();

                var cmd = _connection!.CreateCommand();
                // The document row is deleted last, after its pages.
                cmd.CommandText = "DELETE FROM Documents WHERE Id = @id";
                cmd.Parameters.Add(new SqliteParameter("@id", id.ToString()));
                await cmd.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError("[Delete Error]", ex);
            }
        }
        /// <summary>
        /// Sets the audio path to NULL on the document and on all its pages. Only the database
        /// references are cleared; this method does not touch the audio files.
        /// </summary>
        public async Task ClearDocumentAudiosAsync(Guid id)
        {
            try
            {
                EnsureConnection();
                var cmd = _connection!.CreateCommand();
                // This updates only the document's own audio path. The next statement clears the
                // paths on its pages.
                cmd.CommandText = "UPDATE Documents SET AudioFilePath = NULL WHERE Id = @id";
                cmd.Parameters.Add(new SqliteParameter("@id", id.ToString()));
                await cmd.ExecuteNonQueryAsync();

                var cmdPage = _connection!.CreateCommand();
                // All pages linked to the document are cleared in one statement.
                cmdPage.CommandText = "UPDATE DocumentPages SET AudioFilePath = NULL WHERE DocumentId = @id";
                cmdPage.Parameters.Add(new SqliteParameter("@id", id.ToString()));
                await cmdPage.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError("[ClearAudios Error]", ex);
            }
        }

        /// <summary>
        /// Sets the audio path of a single page to NULL. The audio file itself is not touched.
        /// </summary>
        public async Task ClearPageAudioAsync(Guid pageId)
        {
            try
            {
                EnsureConnection();
                var cmd = _connection!.CreateCommand();
                cmd.CommandText = "UPDATE DocumentPages SET AudioFilePath = NULL WHERE Id = @id";
                cmd.Parameters.Add(new SqliteParameter("@id", pageId.ToString()));
                await cmd.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError("[ClearPageAudio Error]", ex);
            }
        }

        /// <summary>
        /// Removes one page row by its own Id. The page's image and audio files are left on disk.
        /// </summary>
        public async Task DeleteDocumentPageAsync(Guid pageId)
        {
            try
            {
                EnsureConnection();
                var cmd = _connection!.CreateCommand();
                cmd.CommandText = "DELETE FROM DocumentPages WHERE Id = @id";
                cmd.Parameters.Add(new SqliteParameter("@id", pageId.ToString()));
                await cmd.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError("[DeletePage Error]", ex);
            }
        }

        /// <summary>
        /// Returns the document with its pages in PageNumber order, or null when no row matches or
        /// an error occurs.
        /// </summary>
        public async Task<ScannedDocument?> GetDocumentAsync(Guid id)
        {
            try
            {
                EnsureConnection();
                var cmd = _connection!.CreateCommand();
                cmd.CommandText = "SELECT * FROM Documents WHERE Id = @id";
                cmd.Parameters.Add(new SqliteParameter("@id", id.ToString()));

                // The document reader stays open while the pages are loaded. The pages are read
                // through a second command on the same connection.
                using (var reader = await cmd.ExecuteReaderAsync())
                {
                    if (await reader.ReadAsync())
                    {
                        var doc = MapScannedDocument(reader);
                        // The pages come from a separate query. A failure there gives an empty or
                        // partial page list, not an exception.
                        doc.Pages = await GetPagesForDocumentInternal(doc.Id);
                        return doc;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("[GetDocument Error]", ex);
            }
            return null;
        }

        /// <summary>
        /// Returns the most recently scanned documents first, each with its pages loaded. The
        /// default limit is 10. A limit of 0 returns nothing, and in SQLite a negative LIMIT means
        /// no upper bound.
        /// </summary>
        public async Task<IEnumerable<ScannedDocument>> GetDocumentHistoryAsync(int limit = 10)
        {
            var history = new List<ScannedDocument>();
            try
            {
                EnsureConnection();
                var cmd = _connection!.CreateCommand();
                // The LIMIT is bound as a parameter, not written into the SQL text.
                cmd.CommandText = "SELECT * FROM Documents ORDER BY ScanDate DESC LIMIT @limit";
                cmd.Parameters.Add(new SqliteParameter("@limit", limit));

                using (var reader = await cmd.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        var doc = MapScannedDocument(reader);
                        // Each document in the history runs its own page query while the outer
                        // reader is still open.
                        doc.Pages = await GetPagesForDocumentInternal(doc.Id);
                        history.Add(doc);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("[GetDocumentHistory Error]", ex);
            }
            return history;
        }

        /// <summary>
        /// Loads the pages of one document in ascending PageNumber order. It does not call
        /// EnsureConnection, so it relies on its callers having done so. Any error ends the read
        /// and returns the pages collected so far.
        /// </summary>
        private async Task<List<DocumentPage>> GetPagesForDocumentInternal(Guid docId)
        {
            var pages = new List<DocumentPage>();
            try
            {
                var cmdPages = _connection!.CreateCommand();
                // Ordering by PageNumber gives a stable page sequence regardless of the order in
                // which rows were inserted.
                cmdPages.CommandText = @"SELECT * FROM DocumentPages WHERE DocumentId = @docId ORDER BY PageNumber ASC";
                cmdPages.Parameters.Add(new SqliteParameter("@docId", docId.ToString()));
                
                using (var r = await cmdPages.ExecuteReaderAsync())
                {
                    while (await r.ReadAsync())
                    {
                        var page = new DocumentPage
                        {
                            Id = Guid.Parse(r.GetString(r.GetOrdinal("Id"))),
                            DocumentId = docId,
                            PageNumber = r.GetInt32(r.GetOrdinal("PageNumber")),
                            ImagePath = r.IsDBNull(r.GetOrdinal("ImagePath")) ? null : r.GetString(r.GetOrdinal("ImagePath")),
                            PageText = r.IsDBNull(r.GetOrdinal("PageText")) ? null : r.GetString(r.GetOrdinal("PageText")),
                            AudioFilePath = r.IsDBNull(r.GetOrdinal("AudioFilePath")) ? null : r.GetString(r.GetOrdinal("AudioFilePath"))
                        };

                        // Restaura word boxes quando presentes. Caso contrário, mantém
                        // NavigationStructure vazia e a navegação palavra-a-palavra fica inativa para este documento.
                        try
                        {
                            // GetOrdinal throws on a database that lacks the column. The catch
                            // below also covers JSON that cannot be parsed. In both cases the page
                            // is kept without restored boxes.
                            int idx = r.GetOrdinal("WordBoxesJson");
                            if (!r.IsDBNull(idx))
                            {
                                string json = r.GetString(idx);
                                var boxes = System.Text.Json.JsonSerializer.Deserialize(json, ZendeRio.Infrastructure.Services.SettingsJsonContext.Default.ListPersistedWordBox);
                                // Rebuild is called only when the column holds a value. A NULL
                                // column leaves NavigationStructure as the new DocumentPage set
                                // it.
                                page.NavigationStructure = WordBoxPersistence.Rebuild(boxes);
                            }
                        }
                        catch { /* documento antigo sem coluna — ignora silenciosamente */ }

                        pages.Add(page);
                    }
                }
            }
            catch { }
            // The list may be empty when the document has no pages or the query failed.
            return pages;
        }

        // Função utilitária para verificar se coluna existe antes de adicionar (Migração V4)
        private void AddColumnIfMissing(string tableName, string columnName, string columnType)
        {
            // Errors are swallowed, so a failed ALTER leaves the column missing. The guarded reads
            // in GetAllProfilesAsync and GetPagesForDocumentInternal then fall back to their
            // defaults.
            try
            {
                // Pragma table_info traz as colunas
                var pragma = _connection!.CreateCommand();
                // SQLite cannot bind table or column names as parameters, so the names are written
                // into the SQL text. Every call in this file passes literal names.
                pragma.CommandText = $"PRAGMA table_info({tableName});";
                bool exists = false;

                using (var reader = pragma.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string name = reader.GetString(1); // Coluna 'name' no pragma é indice 1
                        if (name.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                        {
                            exists = true;
                            break;
                        }
                    }
                }

                if (!exists)
                {
                    var alterCmd = _connection!.CreateCommand();
                    // For example, ("Profiles", "WordSpacing", "REAL DEFAULT 1.0") runs ALTER
                    // TABLE Profiles ADD COLUMN WordSpacing REAL DEFAULT 1.0, and existing rows
                    // then read 1.0.
                    alterCmd.CommandText = $"ALTER TABLE {tableName} ADD COLUMN {columnName} {columnType};";
                    alterCmd.ExecuteNonQuery();
                }
            }
            catch { }
        }

        /// <summary>
        /// Maps the current row of a Documents query into a ScannedDocument, without pages. The
        /// caller must have advanced the reader to a row first. A NULL Title becomes "Sem Título",
        /// the same fallback SaveDocumentAsync writes.
        /// </summary>
        private ScannedDocument MapScannedDocument(SqliteDataReader reader)
        {
            return new ScannedDocument
            {
                Id = Guid.Parse(reader.GetString(reader.GetOrdinal("Id"))),
                ScanDate = DateTime.Parse(reader.GetString(reader.GetOrdinal("ScanDate"))),
                IsProcessed = reader.GetInt32(reader.GetOrdinal("IsProcessed")) == 1,
                Title = reader.IsDBNull(reader.GetOrdinal("Title")) ? "Sem Título" : reader.GetString(reader.GetOrdinal("Title")),
                RecognizedText = reader.IsDBNull(reader.GetOrdinal("RecognizedText")) ? null : reader.GetString(reader.GetOrdinal("RecognizedText")),
                OriginalImagePath = reader.IsDBNull(reader.GetOrdinal("OriginalImagePath")) ? null : reader.GetString(reader.GetOrdinal("OriginalImagePath")),
                AudioFilePath = reader.IsDBNull(reader.GetOrdinal("AudioFilePath")) ? null : reader.GetString(reader.GetOrdinal("AudioFilePath"))
            };
        }

        // Libera a conexão com o ficheiro do banco de dados de forma segura ao fechar
        public void Dispose()
        {
            // The connection is closed before it is disposed. Null-conditional calls make a second
            // Dispose do nothing.
            _connection?.Close();
            _connection?.Dispose();
            // Clearing the field makes any later operation fail in EnsureConnection, where the
            // method catches the error and logs it or returns its empty result.
            _connection = null;
        }
    }
}
