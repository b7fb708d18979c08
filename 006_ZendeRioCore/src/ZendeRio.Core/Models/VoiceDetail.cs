namespace ZendeRio.Core.Models
{
    public class VoiceDetail
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Language { get; set; }
        public string Gender { get; set; }

        // --- NOVA PROPRIEDADE FORMATADA ---
        public string FormattedName
        {
            get
            {
                // Garante que a string não seja nula
                string cleanName = string.IsNullOrEmpty(DisplayName) ? "Desconhecida" : DisplayName;

                // Remove o prefixo "Microsoft " para limpar a visualização
                if (cleanName.StartsWith("Microsoft ", System.StringComparison.OrdinalIgnoreCase))
                {
                    cleanName = cleanName.Substring("Microsoft ".Length).Trim();
                }

                // Traduz o gênero de Inglês ("Male"/"Female") para Português ("Masculino"/"Feminino")
                string genderPT = "Desconhecido";
                if (string.Equals(Gender, "Male", System.StringComparison.OrdinalIgnoreCase))
                {
                    genderPT = "Masculino";
                }
                else if (string.Equals(Gender, "Female", System.StringComparison.OrdinalIgnoreCase))
                {
                    genderPT = "Feminino";
                }

                return $"{cleanName} - {Language} - {genderPT}";
            }
        }
    }
}
