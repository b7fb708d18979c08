using System.Globalization;

namespace ZendeRio.Infrastructure.Services.Silabada
{
    /// <summary>
    /// Cache thread-safe dos clips WAV sintetizados para a leitura silabada, limitada em bytes
    /// (o menos usado recentemente sai primeiro). A chave junta voz, velocidade, língua, payload e
    /// se o payload é SSML: o mesmo texto noutra voz ou velocidade é outro clip.
    /// </summary>
    public sealed class SyllableAudioCache
    {
        private readonly long _maxCacheBytes;
        private readonly object _lock = new();
        private readonly Dictionary<string, LinkedListNode<KeyValuePair<string, byte[]>>> _map = new(StringComparer.Ordinal);
        private readonly LinkedList<KeyValuePair<string, byte[]>> _lru = new();
        private long _bytes;

        public SyllableAudioCache(long maxCacheBytes)
        {
            _maxCacheBytes = maxCacheBytes;
        }

        public static string MakeKey(string voiceId, double rate, string language, string payload, bool isSsml) =>
            string.Join("|", voiceId, rate.ToString(CultureInfo.InvariantCulture), language, isSsml ? "ssml" : "txt", payload);

        public bool TryGet(string key, out byte[] wav)
        {
            lock (_lock)
            {
                if (_map.TryGetValue(key, out var node))
                {
                    _lru.Remove(node);
                    _lru.AddFirst(node);
                    wav = node.Value.Value;
                    return true;
                }
            }
            wav = Array.Empty<byte>();
            return false;
        }

        public void Add(string key, byte[] wav)
        {
            if (wav.Length > _maxCacheBytes) return; // não cabe: nem entra
            lock (_lock)
            {
                if (_map.Remove(key, out var old))
                {
                    _lru.Remove(old);
                    _bytes -= old.Value.Value.Length;
                }
                _map[key] = _lru.AddFirst(new KeyValuePair<string, byte[]>(key, wav));
                _bytes += wav.Length;
                while (_bytes > _maxCacheBytes && _lru.Last is { } last)
                {
                    _lru.RemoveLast();
                    _map.Remove(last.Value.Key);
                    _bytes -= last.Value.Value.Length;
                }
            }
        }
    }
}
