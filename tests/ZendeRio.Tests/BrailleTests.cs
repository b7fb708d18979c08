/*
 * These tests cover the braille pipeline. Text is translated with liblouis tables or with
 * SimpleBrailleTranslator when no tables are found, cut into pages that fit a 14-cell display, and
 * sent by BrailleDisplayController. Device bytes are turned into input events, and input events
 * into commands. DisplayDouble records each page string it receives, so the tests compare whole
 * page sequences. Packet tests feed bytes through FocusPacketParser.SplitPackets, which hands each
 * complete packet to ProcessSinglePacket and returns any incomplete tail as leftover for the next
 * read.
 */
using ZendeRio.Core.Enums;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using ZendeRio.Infrastructure.Braille;
using ZendeRio.Infrastructure.Braille.Liblouis;

namespace ZendeRio.Tests;

/// <summary>A linha braille ligada (14 células): guarda o texto de cada página que recebe.</summary>
internal sealed class DisplayDouble : IBrailleDisplay
{
    /// <summary>
    /// Every string the controller sends is kept in order. ClearAsync is recorded as an empty
    /// string, so clears show up in the sequence too.
    /// </summary>
    public List<string> Shown { get; } = new();
    /// <summary>
    /// The accessors are empty, so subscriptions are accepted and these events are never raised.
    /// </summary>
    public event EventHandler<BrailleInputEventArgs>? InputReceived { add { } remove { } }
    public event EventHandler<bool>? ConnectionChanged { add { } remove { } }
    public string DeviceModel => "Focus 14";
    /// <summary>
    /// This width sets the page size. "Olá mundo, isto" is 15 characters, one more than 14, so
    /// WordBoundary paging ends the first page at "Olá mundo,".
    /// </summary>
    public int CellCount => 14;
    public bool IsConnected => true;
    public Task<bool> ConnectAsync() => Task.FromResult(true);
    public Task DisconnectAsync() => Task.CompletedTask;
    /// <summary>
    /// Nothing is translated here, so Shown holds the plain page text rather than cell bytes.
    /// </summary>
    public Task DisplayTextAsync(string text) { Shown.Add(text); return Task.CompletedTask; }
    public Task ClearAsync() { Shown.Add(""); return Task.CompletedTask; }
}

public class BrailleTests
{
    // Tabelas do pacote Debian liblouis-data (instalado pelo .ci/run).
    private const string Tables = "/usr/share/liblouis/tables";

    [Fact]
    public async Task Text_goes_to_the_display_page_by_page_in_braille_from_the_liblouis_tables()
    {
        // Como a MainWindow: tradutor comutável, controlador sobre a linha.
        var translator = new SwitchableBrailleTranslator(Tables, BrailleLanguage.PT, BrailleDotMode.EightDot);
        var display = new DisplayDouble();
        var controller = new BrailleDisplayController(display, translator, BraillePagingMode.WordBoundary);

        // This call shows only the first page. The loop then advances until NextPageAsync returns
        // false after the last page.
        await controller.DisplayTextAsync("Olá mundo, isto é um teste.");
        while (await controller.NextPageAsync()) { }

        Assert.Equal(new[] { "Olá mundo,", "isto é um", "teste." }, display.Shown);
        // TableName is a full path under Tables, so only its ending is checked.
        Assert.EndsWith("pt-pt-comp8.ctb", translator.TableName);
        // pt-pt-comp8: O maiúsculo = 1-3-5-7, l = 1-2-3, á = 1-2-3-5-6.
        Assert.Equal(new byte[] { 0x55, 0x07, 0x37 }, translator.Translate(display.Shown[0])[..3]);
    }

    [Fact]
    public async Task A_key_packet_split_across_two_reads_becomes_one_command()
    {
        // Seta direita da pm display (0x82, bit 0x20) → PanRight → unidade de texto seguinte.
        var packet = FocusPacketParser.BuildPacket(FocusPacketParser.PKT_EXT_KEY, 1, 0, 0, new byte[] { 0x20 });
        var processor = new BrailleCommandProcessor();
        var command = new TaskCompletionSource<BrailleCommand>();
        processor.CommandExecuted += (_, c) => command.TrySetResult(c);

        // Como o driver: a sobra da leitura anterior à frente da nova.
        byte[] leftover = Array.Empty<byte>();
        // The packet is split into its first two bytes and the rest, imitating two separate reads
        // from the device.
        foreach (var read in new[] { packet[..2], packet[2..] })
        {
            // The leftover comes first so that a packet split across reads is joined back in byte
            // order.
            var data = leftover.Concat(read).ToArray();
            FocusPacketParser.SplitPackets(data, data.Length,
                p => FocusPacketParser.ProcessSinglePacket(p, processor.ProcessInput), out leftover);
            if (read.Length == 2) Assert.Equal(read, leftover); // sem o comprimento inteiro, nada sai
        }

        // After the second read the whole packet has been consumed. The command is awaited with a
        // timeout because the processor may raise it after ProcessInput returns.
        Assert.Empty(leftover);
        Assert.Equal(BrailleCommand.NextTextUnit, await command.Task.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Theory]
    [InlineData(Tables, BrailleLanguage.PT, BrailleDotMode.SixDot, "Olá 12", "28-15-07-37-00-3C-01-03")] // maiúscula e sinal de número
    [InlineData(Tables, BrailleLanguage.PT, BrailleDotMode.EightDot, "Olá 12", "55-07-37-00-81-83")]
    [InlineData("/nao/existe", BrailleLanguage.PT, BrailleDotMode.EightDot, "Olá 12", "55-07-37-00-81-83")] // sem tabelas: SimpleBrailleTranslator
    public void Each_language_and_dot_mode_translates_with_its_table(string tables, BrailleLanguage language, BrailleDotMode mode, string text, string cells)
    {
        // The translator starts on UK six-dot, so switching to PT is a real change.
        var translator = new SwitchableBrailleTranslator(tables, BrailleLanguage.UK, BrailleDotMode.SixDot);
        // SetTable reports whether the table changed: true the first time, false for the same
        // language and mode again.
        Assert.True(translator.SetTable(language, mode));
        Assert.False(translator.SetTable(language, mode));
        // BitConverter.ToString writes bytes as hyphen-separated hex, the same format as the
        // InlineData strings.
        Assert.Equal(cells, BitConverter.ToString(translator.Translate(text)));
        // When the tables folder is missing, the name falls back to "simple-pt-comp8". The third
        // data row shows this gives the same cells as the eight-dot PT table.
        Assert.Equal(tables == Tables ? BrailleTableCatalog.GetTableFile(language, mode) : "simple-pt-comp8", Path.GetFileName(translator.TableName));
    }

    [Theory]
    [InlineData(BraillePagingMode.FillLine, "abc defgh ij", 5, "abc d|efgh |ij")]
    [InlineData(BraillePagingMode.WordBoundary, "abc defgh ij", 5, "abc|defgh|ij")]
    [InlineData(BraillePagingMode.WordBoundary, "a abcdefghijkl b", 5, "a|abcde|fghij|kl|b")] // palavra maior que a linha
    [InlineData(BraillePagingMode.WordBoundary, "ab  c\td", 5, "ab  c|d")] // separadores como no texto
    public void The_pager_cuts_lines_and_keeps_each_page_offset_in_the_source(BraillePagingMode mode, string text, int cells, string expected)
    {
        // FillLine cuts every 5 characters regardless of words ("abc d", "efgh ", "ij").
        // WordBoundary drops the space at each cut and splits an over-long word into 5-character
        // pieces ("abcde", "fghij", "kl"). Separators inside a page stay as they are, so "ab  c"
        // keeps both spaces.
        var pages = BrailleTextPager.Paginate(text, cells, mode);
        Assert.Equal(expected, string.Join("|", pages.Select(p => p.Text)));
        // Each page's StartIndex and Length must point back to exactly its text in the source, so
        // cursor routing can map cells to text offsets.
        Assert.All(pages, p => Assert.Equal(p.Text, text.Substring(p.StartIndex, p.Length)));
    }

    [Fact]
    public async Task An_announcement_is_shown_over_the_document_which_comes_back_at_the_next_reading_position()
    {
        var display = new DisplayDouble();
        // SimpleBrailleTranslator needs no table files.
        var controller = new BrailleDisplayController(display, new SimpleBrailleTranslator(), BraillePagingMode.WordBoundary);
        // "primeira linha" is 14 characters and fills the first page, so "segunda linha" starts
        // the second page at offset 15.
        await controller.DisplayTextAsync("primeira linha segunda linha");

        await controller.ShowAnnouncementAsync("Pausa");
        // While an announcement is shown, no cell maps to the document, so the offset is -1.
        Assert.Equal(-1, controller.GetTextOffsetForCell(0));
        // Offset 16 falls inside "segunda", so the second page replaces the announcement.
        Assert.True(await controller.GoToCharIndexAsync(16)); // "segunda"
        await controller.ShowAnnouncementAsync("Pausa");
        // Offset 24 is still on the second page, yet the page is sent again, because the
        // announcement had covered it.
        Assert.True(await controller.GoToCharIndexAsync(24)); // "linha", na mesma página

        Assert.Equal(new[] { "primeira linha", "Pausa", "segunda linha", "Pausa", "segunda linha" }, display.Shown);
        // Cell 2 on the page that starts at 15 maps to source offset 17.
        Assert.Equal(15 + 2, controller.GetTextOffsetForCell(2));
        // The page holds 13 characters, so cell 13 is past its text.
        Assert.Equal(-1, controller.GetTextOffsetForCell(13)); // para lá do texto da página
    }

    [Fact]
    public void The_parser_reads_the_model_drops_stray_zeros_and_ignores_key_releases()
    {
        // This is a 48-byte info payload, with the model name written starting at byte 24.
        var info = new byte[40 + 8];
        "Freedom Scientific"u8.CopyTo(info);
        "Focus 40 Blue"u8.CopyTo(info.AsSpan(24));
        var infoPacket = FocusPacketParser.BuildPacket(FocusPacketParser.PKT_INFO, (byte)info.Length, 0, 0, info);
        // BuildPacket appends a checksum so that all bytes of the packet sum to zero modulo 256.
        Assert.Equal(0, infoPacket.Sum(b => b) & 0xFF); // soma de verificação

        // The leading zero byte is stray and must be skipped before the first packet.
        var stream = new byte[] { 0x00 }
            .Concat(new byte[] { FocusPacketParser.PKT_BUTTON, 0, 0, 0 })   // botão esquerdo solto: nada
            .Concat(new byte[] { FocusPacketParser.PKT_BUTTON, 3, 1, 1 })   // roda: +3
            .Concat(new byte[] { FocusPacketParser.PKT_KEY, 0x81, 0x20, 0 }) // pontos 1+8 com seletor direito
            .Concat(infoPacket).ToArray();
        var inputs = new List<BrailleInputEventArgs>();
        var models = new List<FocusPacketParser.DeviceInfo>();
        FocusPacketParser.SplitPackets(stream, stream.Length,
            p => FocusPacketParser.ProcessSinglePacket(p, inputs.Add, models.Add), out var leftover);

        Assert.Empty(leftover);
        // The button release produced no input, so the wheel event is the first input, with its
        // amount carried in CellIndex.
        Assert.Equal((BrailleKey.Wheel, 3), (inputs[0].Key, inputs[0].CellIndex));
        Assert.Equal(new[] { BrailleKey.Dot1, BrailleKey.Dot8, BrailleKey.SelectorRight }, inputs[1].Chords);
        // There are exactly two inputs: the release is ignored, and the info packet goes to the
        // models callback.
        Assert.Equal(2, inputs.Count);
        Assert.Equal(("Freedom Scientific", "Focus 40 Blue", 40), (models[0].Manufacturer, models[0].Model, models[0].CellCount));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(3)]
    public void A_routing_key_press_parses_to_cursor_router_with_its_cell(byte cell)
    {
        // Botão de routing premido (a2 bit 0) na fila de células (a3 = 0), a1 = célula.
        var inputs = new List<BrailleInputEventArgs>();
        // A single packet is passed directly. The device-info callback is left out because a
        // button packet does not use it.
        FocusPacketParser.ProcessSinglePacket(new byte[] { FocusPacketParser.PKT_BUTTON, cell, 1, 0 }, inputs.Add);
        Assert.Equal((BrailleKey.CursorRouter, (int)cell), (Assert.Single(inputs).Key, inputs[0].CellIndex));
    }

    [Theory]
    [InlineData(BrailleKey.PanLeft)]
    [InlineData(BrailleKey.PanRight)]
    [InlineData(BrailleKey.Panel0)]
    [InlineData(BrailleKey.Dot8)]
    public async Task The_pan_and_page_keys_give_commands_the_main_window_handles(BrailleKey key)
    {
        var processor = new BrailleCommandProcessor();
        var command = new TaskCompletionSource<BrailleCommand>();
        processor.CommandExecuted += (_, c) => command.TrySetResult(c);
        // The input is mapped to a command, and the test awaits that command.
        processor.ProcessInput(new BrailleInputEventArgs(key));

        // MainWindow.xaml.cs não compila aqui: o switch de BrailleCommandProcessor_CommandExecuted tem de ter o caso.
        var mainWindow = File.ReadAllText(Path.Combine(XamlBindingTests.Src004, "ZendeRio", "MainWindow.xaml.cs"));
        // The test reads MainWindow.xaml.cs as text from XamlBindingTests.Src004 and requires a
        // case label for the produced command.
        Assert.Contains($"case BrailleCommand.{await command.Task.WaitAsync(TimeSpan.FromSeconds(5))}:", mainWindow);
    }

    [Theory]
    [InlineData(new[] { BrailleKey.Space, BrailleKey.Dot1, BrailleKey.Dot3 }, BrailleCommand.ReadCurrentLine)] // acorde: espaço + 1-3
    [InlineData(new[] { BrailleKey.Dot1, BrailleKey.Dot3 }, BrailleCommand.None)]                             // sem espaço não é acorde
    [InlineData(new[] { BrailleKey.Dot8 }, BrailleCommand.NextPage)]
    [InlineData(new[] { BrailleKey.CursorRouter }, BrailleCommand.ActivateRouting)]
    public async Task Keys_pressed_together_are_read_as_one_chord(BrailleKey[] keys, BrailleCommand expected)
    {
        var processor = new BrailleCommandProcessor();
        var commands = new List<BrailleCommand>();
        // Commands are collected rather than awaited, so the test can also prove that no command
        // arrives, as in the Dot1+Dot3 row.
        processor.CommandExecuted += (_, c) => { lock (commands) commands.Add(c); };

        foreach (var key in keys) processor.ProcessInput(new BrailleInputEventArgs(key)); // teclas a chegar uma a uma
        // The fixed wait gives the processor time to group the keys into a chord and raise its
        // command before the list is checked.
        await Task.Delay(500);

        // An expected None means the list must stay empty. Otherwise exactly one command must
        // arrive for all the keys together.
        Assert.Equal(expected == BrailleCommand.None ? Array.Empty<BrailleCommand>() : new[] { expected }, commands);
    }
}
