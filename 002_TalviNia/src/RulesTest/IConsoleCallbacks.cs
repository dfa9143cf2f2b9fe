/*
 * Console output hooks: a plain Log plus one WriteLine method for each of five colours.
 */
namespace RulesTest
{
    public interface IConsoleCallbacks
    {
        void Log(string text);
        void WriteLineGreen(string s);
        void WriteLineYellow(string s);
        void WriteLineBlue(string s);
        void WriteLineCyan(string s);
        void WriteLineRed(string s);
    }
}
