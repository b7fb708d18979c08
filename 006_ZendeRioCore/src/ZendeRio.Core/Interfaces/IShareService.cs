namespace ZendeRio.Core.Interfaces;

public interface IShareService
{
    /// <summary>
    /// Compartilha um arquivo recém-gerado pelo mecanismo de compartilhamento do sistema.
    /// </summary>
    /// <param name="title">Título compartilhado com o destino.</param>
    /// <param name="filePath">Caminho do arquivo a compartilhar.</param>
    /// <param name="windowHandle">HWND da janela que dispara o compartilhamento.</param>
    public void ShareFile(string title, string filePath, IntPtr windowHandle);
}
