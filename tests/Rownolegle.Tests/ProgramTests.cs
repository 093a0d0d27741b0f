/*
 * Runs the built Rownolegle.dll through the dotnet host as a child process and checks the lines it
 * prints in three modes: no argument, "petle" and "petle2". Each test calls Uruchom, which
 * collects the output, may answer one prompt with Enter, closes input and waits for exit, all
 * within the limit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Równoległe.Tests
{
  public class ProgramTests
  {
    /// <summary>
    /// Milliseconds for each wait in Uruchom (120000 ms is two minutes), passed to Task.Wait and
    /// WaitForExit.
    /// </summary>
    const int limit = 120000;

    /// <summary>
    /// Starts the built program as its users do and reads its lines. With czekajNa it waits
    /// for a line that starts with it and sends Enter; then it closes the input and checks
    /// that the program ends.
    /// </summary>
    static List<string> Uruchom(string czekajNa, params string[] args)
    {
      var info = new ProcessStartInfo("dotnet")
        { RedirectStandardInput = true, RedirectStandardOutput = true };
      info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Rownolegle.dll"));
      foreach (string a in args)
        info.ArgumentList.Add(a);
      var linie = new List<string>();
      using Process p = Process.Start(info);
      // Appends every line read to linie; with a marker it returns true at the first matching line
      // and leaves the rest unread, and with null it reads to end of stream.
      Func<string, bool> czytaj = (znacznik) =>
      {
        string l;
        while ((l = p.StandardOutput.ReadLine()) != null)
        {
          linie.Add(l);
          if (znacznik != null && l.StartsWith(znacznik))
            return true;
        }
        return znacznik == null;
      };
      try
      {
        if (czekajNa != null)
        {
          // Reading runs on a task so that a silent program fails the assertion after the limit
          // instead of blocking the test forever.
          Task<bool> t = Task.Run(() => czytaj(czekajNa));
          Assert.True(t.Wait(limit) && t.Result, "Brak linii: "+czekajNa);
          p.StandardInput.WriteLine();
        }
        p.StandardInput.Close();
        Assert.True(Task.Run(() => czytaj(null)).Wait(limit));
        Assert.True(p.WaitForExit(limit));
      }
      finally
      {
        // A failed assertion jumps here with the child still running, so its whole process tree is
        // killed.
        if (!p.HasExited)
          p.Kill(true);
      }
      return linie;
    }

    [Fact]
    public void Main_ZadanieZArgumentem()
    {
      List<string> linie = Uruchom("Zadanie: ");
      int stop = linie.FindIndex(l => l.StartsWith("Main stop: "));
      int zadanie = linie.FindIndex(l => l.StartsWith("Zadanie: "));
      // An absent "Main stop" line gives -1 and fails, as does one printed after the result.
      Assert.InRange(stop, 0, zadanie-1);
      Assert.Contains(linie, l => l.StartsWith("Początek działania akcji - zadanie-metoda, "));
      Assert.Contains(linie, l => l.StartsWith("Koniec działania akcji - zadanie-metoda, "));
      // Splitting on space and comma turns "Zadanie: 123, ..." into "Zadanie:", "123", so element
      // 1 is the tick count.
      long wynik = long.Parse(linie[zadanie].Split(' ', ',')[1]);
      Assert.InRange(DateTime.Now.Ticks-wynik, 0, TimeSpan.TicksPerMinute);
    }

    [Fact]
    public void Petle_CzasyIPrzyspieszenie()
    {
      List<string> linie = Uruchom(null, "petle");
      Assert.Equal(4, linie.Count);
      Assert.Equal("Liczba procesorów: "+Environment.ProcessorCount, linie[0]);
      Match sekw = Regex.Match(linie[1], @"^Czas obliczeń sekw\.: (\d+) ms$");
      Match równ = Regex.Match(linie[2], @"^Czas obliczeń równ\.: (\d+) ms$");
      Assert.True(sekw.Success && równ.Success);
      Assert.StartsWith("\"Przyspieszenie\": ", linie[3]);
      // Substring(18) skips the quoted prefix; for 800 ms and 200 ms the line must read 4.
      Assert.Equal(double.Parse(sekw.Groups[1].Value)/double.Parse(równ.Groups[1].Value),
        double.Parse(linie[3].Substring(18)));
    }

    [Fact]
    public void Petle2_StopKończyPętlę()
    {
      List<string> linie = Uruchom(null, "petle2");
      Assert.Matches(@"^Duration: \d+ ms$", linie[^1]);
      Assert.Contains("Stop", linie);
      // Drops the final Duration line and every Stop line.
      List<string> iteracje = linie.GetRange(0, linie.Count-1).FindAll(l => l!="Stop");
      Assert.InRange(iteracje.Count, 1, 999);
      long licznik = 0, suma = 0, maksLicznik = 0, maksSuma = 0;
      foreach (string l in iteracje)
      {
        Match m = Regex.Match(l, @"^([0-6]) (\d+) (\d+) (.*)$");
        Assert.True(m.Success, l);
        int n = int.Parse(m.Groups[1].Value);
        // Even values print bare and odd ones bracketed, for example 3 gives "[3]; ".
        string s = n%2==0 ? n+"; " : "["+n+"]; ";
        Assert.Equal(n==0 ? "Stop; "+s : s, m.Groups[4].Value);
        if (n%2==0) { licznik++; suma += n; }
        maksLicznik = Math.Max(maksLicznik, long.Parse(m.Groups[2].Value));
        maksSuma = Math.Max(maksSuma, long.Parse(m.Groups[3].Value));
      }
      // The iteration that updates them last prints the full totals.
      Assert.Equal((licznik, suma), (maksLicznik, maksSuma));
    }
  }
}
