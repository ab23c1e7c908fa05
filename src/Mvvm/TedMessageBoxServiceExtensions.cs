/*
 * Extension methods over IMessageBoxService that fix the buttons and icon for four kinds of
 * message: information, warning and error show only OK, and a question shows Yes and No. Each kind
 * has a one-argument overload that takes a default caption from the Messages resources and
 * forwards to its two-argument overload. That overload passes through the private ShowMessage
 * helper to the service's Show call.
 */
using System.Windows;
using DevExpress.Mvvm;
using Welnevel.Ted.Editor.Assets;

namespace Welnevel.Ted.Editor.Mvvm
{
  public static class TedMessageBoxServiceExtensions
  {
    public static MessageBoxResult ShowInfo(this IMessageBoxService service, string message)
    {
      return service.ShowInfo(Messages.Information, message);
    }

    public static MessageBoxResult ShowInfo(this IMessageBoxService service, string caption, string message)
    {
      return service.ShowMessage(caption, message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
    }

    public static MessageBoxResult ShowWarning(this IMessageBoxService service, string message)
    {
      return service.ShowWarning(Messages.AttentionExclamation, message);
    }

    public static MessageBoxResult ShowWarning(this IMessageBoxService service, string caption, string message)
    {
      return service.ShowMessage(caption, message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
    }

    public static MessageBoxResult ShowError(this IMessageBoxService service, string message)
    {
      // The default error caption is the localized Error text with an exclamation mark appended.
      return service.ShowError(Messages.Error + "!", message);
    }

    public static MessageBoxResult ShowError(this IMessageBoxService service, string caption, string message)
    {
      return service.ShowMessage(caption, message, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    public static MessageBoxResult ShowQuestion(this IMessageBoxService service, string message)
    {
      return service.ShowQuestion(Messages.ApplicationTitle, message);
    }

    public static MessageBoxResult ShowQuestion(this IMessageBoxService service, string caption, string message)
    {
      return service.ShowMessage(caption, message, MessageBoxButton.YesNo, MessageBoxImage.Question);
    }

    private static MessageBoxResult ShowMessage(this IMessageBoxService service, string caption, string message, MessageBoxButton buttons, MessageBoxImage image)
    {
      // Show takes the message first and the caption second, the reverse of this helper's
      // parameter order.
      return service.Show(message, caption, buttons, image);
    }
  }
}
