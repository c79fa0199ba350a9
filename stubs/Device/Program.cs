// The start: launches the app on the phone stand-in, then reads the user's commands from
// standard input, one a line, and prints the screen after each (see Phone2User.Help).
using Spedice.Device;

Console.OutputEncoding = System.Text.Encoding.UTF8;
Console.WriteLine(Phone2User.Start());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine("> " + line);
    Console.WriteLine(Phone2User.Do(line));
}
