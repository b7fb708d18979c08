/*
 * Holds the in-app manual as a fixed, ordered list of thirteen sections, each pairing a display
 * number and title with Portuguese body text written to be spoken. ManualContent.Sections is built
 * once by a static property initializer and is only read after that; a ManualSection cannot change
 * after construction. Callers take SpokenText for the full line to speak and can use Anchor to
 * match a section to a page. Six sections carry a page id and the other seven leave it null. The
 * list order is the reading order, and the Number strings run from "1" to "13" to match it.
 */
using System.Collections.Generic;

namespace ZendeRio.Help
{
    /// <summary>
    /// A single section of the manual: a numbered title and its body text.
    /// The body is written to be read aloud - short sentences, no symbols.
    /// </summary>
    public sealed class ManualSection
    {
        /// <summary>
        /// Kept as text rather than an integer so it drops straight into SpokenText. Nothing checks
        /// that it matches the section's position in the list.
        /// </summary>
        public string Number { get; }
        /// <summary>
        /// No shown title has closing punctuation, because SpokenText adds a full stop after it; a
        /// title ending in a period would produce two full stops in the composed text.
        /// </summary>
        public string Title { get; }
        /// <summary>
        /// Each body is built from concatenated strings, each ending with a full stop and a space
        /// before the next one, so the joins form one paragraph. A missing trailing space would run
        /// two sentences together when spoken.
        /// </summary>
        public string Body { get; }

        /// <summary>
        /// Page id this section documents.
        /// Null for sections that are not tied to a single page.
        /// </summary>
        public string? Anchor { get; }

        /// <summary>
        /// Stores the four values exactly as given, with no null checks, trimming or validation;
        /// anchor is optional and defaults to null.
        /// </summary>
        public ManualSection(string number, string title, string body, string? anchor = null)
        {
            Number = number;
            Title = title;
            Body = body;
            // A null Anchor means the section belongs to no single page. Passing anchor: null
            // explicitly, as section 2 does, and leaving the argument out, as sections 4, 7, 8, 12
            // and 13 do, both end with the same null value.
            Anchor = anchor;
        }

        /// <summary>The single string read aloud: "1. Title. Body."</summary>
        public string SpokenText => $"{Number}. {Title}. {Body}";
    }

    /// <summary>
    /// The full text of the in-app manual. Keep sentences short and concrete:
    /// this text is read aloud by a screen reader and is the only help a blind
    /// user has, so every screen, key and button must be described in words.
    /// </summary>
    public static class ManualContent
    {
        /// <summary>
        /// Built once, the first time ManualContent is used, and never replaced, since the property
        /// has only a getter. The anchored sections are 1 "inicio", 5 "scanner", 6 "dashboard", 9
        /// "bibliotecas", 10 "settings" and 11 "ativacao". As an example, section 10 yields the
        /// SpokenText "10. Definições. Nas Definições pode mudar a voz...", with the body following
        /// the title after a full stop. The bodies name keys, scanner buttons and screens in words
        /// rather than symbols, for example "Controlo mais Shift mais S" for the Settings shortcut.
        /// Section 4 counts the five scanner buttons from the left, and sections 5, 6 and 8 refer
        /// to those buttons by position.
        /// </summary>
        public static IReadOnlyList<ManualSection> Sections { get; } = new List<ManualSection>
        {
            new ManualSection(
                "1",
                "Bem-vindo ao LeiaFácil",
                "O LeiaFácil lê em voz alta documentos em papel e ficheiros do computador. " +
                "Digitaliza uma página, reconhece o texto e lê-o para si. " +
                "Para abrir o LeiaFácil a partir de qualquer sítio do Windows, prima Controlo mais Alt mais L. " +
                "Se a aplicação já estiver aberta, essa tecla traz a janela para a frente. " +
                "Há também um atalho chamado Leia Fácil no ambiente de trabalho. " +
                "Este manual é lido por voz. Para o abrir a qualquer momento, prima a tecla F1. Para o fechar, prima Escape.",
                anchor: "inicio"),

            new ManualSection(
                "2",
                "Como navegar neste manual",
                "Use as setas para baixo ou para a direita para avançar para a secção seguinte. " +
                "Use as setas para cima ou para a esquerda para recuar. " +
                "Prima a barra de espaço para pausar ou retomar a leitura. " +
                "Prima a tecla R para repetir a secção atual desde o início. " +
                "Prima a tecla Início para ir à primeira secção, ou a tecla Fim para a última. Prima Escape para sair do manual.",
                anchor: null),

            new ManualSection(
                "3",
                "Comandos essenciais em qualquer ecrã",
                "Estes comandos funcionam em toda a aplicação. " +
                "F1 abre este manual. " +
                "Controlo mais Shift mais T diz-lhe em que ecrã está. " +
                "Controlo mais Shift mais H lê a lista de atalhos do ecrã atual. " +
                "Controlo mais Shift mais Espaço pausa ou retoma a leitura do documento. " +
                "A tecla mais aumenta a velocidade da voz, e a tecla menos diminui.",
                anchor: null),

            new ManualSection(
                "4",
                "Conhecer o scanner pelo toque",
                "O scanner tem cinco botões, numa fila. Estão sempre pela mesma ordem. " +
                "Fique de frente para o scanner: os botões estão à sua frente, da esquerda para a direita. " +
                "São todos iguais ao toque, por isso conte sempre a partir da ponta esquerda. " +
                "O primeiro botão digitaliza e lê. O segundo pausa ou retoma a leitura. " +
                "O terceiro guarda o documento. O quarto abre um ficheiro para importar. " +
                "O quinto envia o documento para a impressora de Braille. " +
                "Para fixar: o primeiro digitaliza e lê, o do meio pausa, e o último imprime em Braille."),

            new ManualSection(
                "5",
                "Digitalizar um documento",
                "Coloque a página no scanner. Prima o primeiro botão do scanner, à esquerda da fila, ou o botão Digitalizar no ecrã. " +
                "A aplicação diz A digitalizar, e depois A reconhecer, enquanto trabalha. " +
                "Quando termina, começa a ler o texto em voz alta. " +
                "Se a página sair em branco, a aplicação avisa. Verifique a folha e tente outra vez.",
                anchor: "scanner"),

            new ManualSection(
                "6",
                "Ouvir e ler o documento",
                "O texto é lido em voz alta automaticamente. " +
                "Para pausar ou retomar, use o segundo botão do scanner, ou Controlo mais Shift mais Espaço. " +
                "Use as setas esquerda e direita para recuar e avançar no texto. " +
                "Para marcar a posição atual e voltar a ela mais tarde, prima Controlo mais B.",
                anchor: "dashboard"),

            new ManualSection(
                "7",
                "Ver melhor: letra, contraste e foco",
                "Para quem tem alguma visão, há ferramentas na barra de cima, à direita. " +
                "Pode aumentar ou diminuir o tamanho da letra, com os botões mais e menos, ou com Controlo mais e Controlo menos. " +
                "Pode mudar o contraste das cores. " +
                "Pode ligar a leitura linha a linha, uma linha-guia por baixo do texto, e uma máscara que tapa tudo menos a linha que está a ler."),

            new ManualSection(
                "8",
                "Guardar, imprimir e partilhar",
                "Na barra de baixo pode guardar o documento, imprimi-lo em tinta, ou partilhá-lo como PDF. " +
                "Atalhos: Controlo mais S guarda, e Controlo mais P imprime. " +
                "Para enviar o documento para a impressora de Braille, use o quinto botão do scanner. " +
                "A impressão em Braille precisa de uma impressora de Braille já configurada nas Definições."),

            new ManualSection(
                "9",
                "Bibliotecas digitais",
                "Pode procurar e abrir livros das bibliotecas digitais. " +
                "No ecrã principal, use o botão Bibliotecas Digitais na barra de baixo. " +
                "Escolha um livro da lista para o abrir e ouvir.",
                anchor: "bibliotecas"),

            new ManualSection(
                "10",
                "Definições",
                "Nas Definições pode mudar a voz e a sua velocidade, as cores, o tamanho dos menus, e a impressora. " +
                "Para abrir as Definições a partir de qualquer ecrã, prima Controlo mais Shift mais S.",
                anchor: "settings"),

            new ManualSection(
                "11",
                "Ativar a aplicação",
                "Se a aplicação ainda não estiver ativada, aparece o ecrã de ativação. " +
                "Nesse ecrã pode ouvir o seu código de identificação, copiá-lo, e importar o ficheiro de licença. " +
                "Este manual continua disponível no ecrã de ativação: prima F1 a qualquer momento. " +
                "Depois de importar uma licença válida, a aplicação abre normalmente.",
                anchor: "ativacao"),

            new ManualSection(
                "12",
                "Resolução de problemas",
                "Se a leitura ficar muda, verifique nas Definições se está escolhida uma voz, e experimente outra voz. " +
                "Se as vozes não instalarem, desligue qualquer VPN e tente de novo. " +
                "Se uma página sair sempre em branco, verifique se o papel está bem colocado no scanner e com o texto para baixo."),

            new ManualSection(
                "13",
                "Suporte",
                "Se precisar de ajuda que este manual não resolve, contacte o suporte técnico. " +
                "Os dados de contacto estão nas Definições, na secção de suporte."),
        };
    }
}
