// The phone stand-in's console: its argument is the MFA server's address; it reads one command a
// line from standard input and prints the screen after each (see the README).
using System;

var phone = new Phone.Phone();
Console.Write(phone.Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/"));
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
    Console.Write(phone.Do(line));
