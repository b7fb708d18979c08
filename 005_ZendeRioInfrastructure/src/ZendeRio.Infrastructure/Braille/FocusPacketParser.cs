namespace ZendeRio.Infrastructure.Braille;

using System;
using System.Collections.Generic;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Models;

/// <summary>
/// Framer do fluxo de bytes USB da linha Focus 14/40/70. Puro e sem I/O: testável
/// isoladamente contra quadros capturados em hex.
///
/// Enquadramento:
///  - Byte 0x00 solto é descartado.
///  - Pacote curto = opcode direto: 4 bytes [Op, a1, a2, a3] (KEY/BUTTON/ACK/NAK).
///  - Pacote longo com ID: Op com bit 0x80 e comprimento em a1:
///    [Op, len, a2, a3, payload..., checksum]; total = 4 + len + 1.
///  - Os relatórios de botão saem como curtos: a1 = botão ou delta do wheel,
///    a2 bit 0 = pressionado, a3 = 1 para wheel.
/// </summary>
public static class FocusPacketParser
{
    public const byte PKT_QUERY = 0x00;
    public const byte PKT_ACK = 0x01;
    public const byte PKT_NAK = 0x02;
    public const byte PKT_KEY = 0x03;     // teclas do teclado braille
    public const byte PKT_BUTTON = 0x04;  // botões + wheel
    public const byte PKT_WHEEL = 0x05;   // histórico; nas Focus o wheel vem embutido no 0x04
    public const byte PKT_CONFIG = 0x0F;
    public const byte PKT_INFO = 0x80;    // resposta do QUERY (longa)
    public const byte PKT_WRITE = 0x81;   // escrita de display
    public const byte PKT_EXT_KEY = 0x82; // evento de tecla do pm display
    public const byte CFG_EXTKEY = 0x02;

    private const int INFO_MANUF_LEN = 24;
    private const int INFO_MODEL_LEN = 16;
    private const int INFO_FW_LEN = 8;

    /// <summary>
    /// Divide bytes brutos em quadros completos; retorna o lote incompleto final como leftover.
    /// Bytes 0x00 soltos são ignorados.
    /// </summary>
    public static void SplitPackets(byte[] data, int length, Action<byte[]> onPacket, out byte[] leftover)
    {
        leftover = Array.Empty<byte>();
        if (data == null || length <= 0 || onPacket == null) return;

        int i = 0;
        while (i < length)
        {
            byte first = data[i];

            if (first == 0x00)
            {
                i++;
                continue;
            }

            int total = 4;
            if ((first & 0x80) != 0)
            {
                if (i + 1 >= length) break; // precisa do length: fica como leftover
                total = 4 + data[i + 1] + 1;
            }

            if (i + total > length) break; // pacote incompleto: aguarda a próxima leitura

            byte[] packet = new byte[total];
            Array.Copy(data, i, packet, 0, total);
            onPacket(packet);
            i += total;
        }

        if (i < length)
        {
            leftover = new byte[length - i];
            Array.Copy(data, i, leftover, 0, leftover.Length);
        }
    }

    public static void ProcessSinglePacket(
        byte[] packet,
        Action<BrailleInputEventArgs> onInput,
        Action<DeviceInfo>? onInfo = null,
        Action? onAck = null,
        Action<byte>? onNak = null)
    {
        if (packet == null || packet.Length < 4 || onInput == null) return;

        switch (packet[0])
        {
            case PKT_ACK:
                onAck?.Invoke();
                break;
            case PKT_NAK:
                onNak?.Invoke(packet[1]);
                break;
            case PKT_INFO when onInfo != null:
                ParseInfoPacket(packet, onInfo);
                break;
            case PKT_KEY:
                ParseKeyPacket(packet, onInput);
                break;
            case PKT_BUTTON:
                ParseButtonPacket(packet, onInput);
                break;
            case PKT_EXT_KEY:
                ParseExtKeyPacket(packet, onInput);
                break;
        }
    }

    /// <summary>
    /// QUERY 0x80. As cargas têm tamanho fixo (24/16/8), mas lemos pelo
    /// campo de comprimento do pacote por segurança. A contagem de células
    /// vem do nome do modelo.
    /// </summary>
    private static void ParseInfoPacket(byte[] packet, Action<DeviceInfo> onInfo)
    {
        int payloadLen = packet[1];
        string Slice(int start, int len)
        {
            int end = Math.Min(start + len, payloadLen);
            if (end <= start) return string.Empty;
            var sb = new System.Text.StringBuilder(len);
            for (int i = start; i < end; i++)
            {
                byte b = packet[4 + i];
                if (b == 0x00) break;
                sb.Append((char)b);
            }
            return sb.ToString().Trim();
        }

        if (packet.Length < 4 + payloadLen) return; // corpo truncado

        string manufacturer = Slice(0, INFO_MANUF_LEN);
        string model = Slice(INFO_MANUF_LEN, INFO_MODEL_LEN);
        string firmware = Slice(40, INFO_FW_LEN);
        int modelCells = ResolveCellCount(model);
        onInfo(new DeviceInfo(manufacturer, model, firmware, modelCells));
    }

    public static readonly System.Collections.Generic.Dictionary<string, int> KnownModels =
        new(StringComparer.OrdinalIgnoreCase)
        {
            { "Focus 14", 14 }, { "Focus 40", 40 }, { "Focus 44", 44 }, { "Focus 70", 70 },
            { "Focus 80", 80 }, { "Focus 84", 84 }, { "pm display 20", 20 }, { "pm display 40", 40 }
        };

    /// <summary>
    /// Conta de células para modelos conhecidos. Fora da tabela, usa o primeiro número
    /// do nome do modelo se for um tamanho conhecido (14/20/40/44/70/80/84); caso contrário 0.
    /// </summary>
    public static int ResolveCellCount(string model)
    {
        if (string.IsNullOrWhiteSpace(model)) return 0;
        if (KnownModels.TryGetValue(model.Trim(), out int known)) return known;

        int end = 0;
        while (end < model.Length && !char.IsDigit(model[end])) end++;
        int start = end;
        while (end < model.Length && char.IsDigit(model[end])) end++;

        if (end > start && int.TryParse(model.Substring(start, end - start), out int cells))
        {
            switch (cells)
            {
                case 14:
                case 20:
                case 40:
                case 44:
                case 70:
                case 80:
                case 84:
                    return cells;
            }
        }

        return 0;
    }

    // --- Codificação do pacote KEY ---
    // A1 = pontos 1..8 (bit 0 = ponto 1)
    // A3 = bits 0x04/0x08/0x10/0x20/0x80 para as teclas de navegação
    // A4 = bit 0 (0x01) ENTER_LEFT; bit 1 (0x02) ENTER_RIGHT.
    private static void ParseKeyPacket(byte[] packet, Action<BrailleInputEventArgs> onInput)
    {
        byte a1 = packet[1], a3 = packet[2], a4 = packet[3];
        var keys = new List<BrailleKey>(8);

        if ((a1 & 0x01) != 0) keys.Add(BrailleKey.Dot1);
        if ((a1 & 0x02) != 0) keys.Add(BrailleKey.Dot2);
        if ((a1 & 0x04) != 0) keys.Add(BrailleKey.Dot3);
        if ((a1 & 0x08) != 0) keys.Add(BrailleKey.Dot4);
        if ((a1 & 0x10) != 0) keys.Add(BrailleKey.Dot5);
        if ((a1 & 0x20) != 0) keys.Add(BrailleKey.Dot6);
        if ((a1 & 0x40) != 0) keys.Add(BrailleKey.Dot7);
        if ((a1 & 0x80) != 0) keys.Add(BrailleKey.Dot8);

        if ((a3 & 0x04) != 0) keys.Add(BrailleKey.RockerDown);
        if ((a3 & 0x08) != 0) keys.Add(BrailleKey.RockerUp);
        if ((a3 & 0x10) != 0) keys.Add(BrailleKey.SelectorLeft);
        if ((a3 & 0x20) != 0) keys.Add(BrailleKey.SelectorRight);
        if ((a3 & 0x80) != 0) keys.Add(BrailleKey.SwitchDown);

        if ((a4 & 0x01) != 0) keys.Add(BrailleKey.EnterLeft);
        if ((a4 & 0x02) != 0) keys.Add(BrailleKey.EnterRight);

        // Um único evento carrega o acorde; a primeira tecla é a principal.
        if (keys.Count > 0)
            onInput(new BrailleInputEventArgs(keys[0], true, -1, keys.ToArray()));
    }

    private static void ParseButtonPacket(byte[] packet, Action<BrailleInputEventArgs> onInput)
    {
        int opA = packet[1];
        byte opB = packet[2];
        byte a4 = packet[3];

        // Bit 0 de opB = pressionado; sem ele é soltura e nada é emitido.
        bool isDown = (opB & 0x01) != 0;
        if (!isDown) return;

        if (a4 == 1) // wheel: opA = delta
        {
            onInput(new BrailleInputEventArgs(BrailleKey.Wheel, true, opA, null));
            return;
        }

        // Senão é um botão de routing: opA = célula, a contar de 0 (descrição pública do protocolo Focus).
        onInput(new BrailleInputEventArgs(BrailleKey.CursorRouter, true, opA, null));
    }

    private static void ParseExtKeyPacket(byte[] packet, Action<BrailleInputEventArgs> onInput)
    {
        if (packet.Length < 5) return;
        byte keys = packet[4];
        // bit 4/6 (0x10/0x40) = seta cima/esquerda; bit 5/7 (0x20/0x80) = seta baixo/direita
        if ((keys & 0x10) != 0 || (keys & 0x40) != 0)
            onInput(new BrailleInputEventArgs(BrailleKey.PanLeft, true, -1, null));
        if ((keys & 0x20) != 0 || (keys & 0x80) != 0)
            onInput(new BrailleInputEventArgs(BrailleKey.PanRight, true, -1, null));
    }

    /// <summary>opcode + args + payload + checksum (soma = 0 mod 256). Sem payload, só os 4 bytes.</summary>
    public static byte[] BuildPacket(byte opCode, byte arg1 = 0, byte arg2 = 0, byte arg3 = 0, byte[]? payload = null)
    {
        int payloadLen = payload?.Length ?? 0;
        var packet = new byte[4 + payloadLen + (payload != null ? 1 : 0)];

        packet[0] = opCode;
        packet[1] = arg1;
        packet[2] = arg2;
        packet[3] = arg3;

        if (payload != null)
        {
            Array.Copy(payload, 0, packet, 4, payloadLen);
            int sum = 0;
            for (int i = 0; i < packet.Length - 1; i++)
                sum = (sum + packet[i]) & 0xFF;
            packet[packet.Length - 1] = (byte)((0 - sum) & 0xFF);
        }
        return packet;
    }

    public readonly struct DeviceInfo
    {
        public string Manufacturer { get; }
        public string Model { get; }
        public string Firmware { get; }
        public int CellCount { get; }

        public DeviceInfo(string manufacturer, string model, string firmware, int cellCount)
        {
            Manufacturer = manufacturer;
            Model = model;
            Firmware = firmware;
            CellCount = cellCount;
        }
    }
}
