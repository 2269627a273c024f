/*
 * Typed lookup of a named command-line argument, where the caller supplies the value to use when
 * the argument is absent.
 */
namespace RenlaVan.Interfaces.Process
{
	public interface ICommandLineArguments
	{
		T GetArgumentValue<T>(string argumentName, T defaultValue);
	}
}
