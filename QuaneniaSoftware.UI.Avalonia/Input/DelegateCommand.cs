namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Represents a command that runs a delegate with a typed parameter.
/// </summary>
/// <typeparam name="T">The type of the command parameter.</typeparam>
public class DelegateCommand<T> : ICommand {

	private readonly Action<T> execute;
	private readonly Func<T, bool>? canExecute;

	/// <summary>
	/// Initializes a new instance of the <see cref="DelegateCommand{T}"/> class.
	/// </summary>
	/// <param name="execute">The action to run.</param>
	/// <param name="canExecute">Whether the command can run for a parameter; <c>null</c> for always.</param>
	public DelegateCommand(Action<T> execute, Func<T, bool>? canExecute = null) {
		this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
		this.canExecute = canExecute;
	}

	/// <summary>
	/// Occurs when whether the command can run may have changed; it depends only on the parameter,
	/// so this is never raised.
	/// </summary>
	public event EventHandler? CanExecuteChanged { add { } remove { } }

	/// <inheritdoc/>
	public bool CanExecute(object? parameter) => canExecute?.Invoke((T)parameter!) ?? true;

	/// <inheritdoc/>
	public void Execute(object? parameter) => execute((T)parameter!);
}
