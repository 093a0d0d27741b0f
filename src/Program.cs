/*
 * Runs one of three concurrency demos chosen by the first command-line argument. "petle" times a
 * sequential nested loop against Parallel.For over the same random data and prints the ratio.
 * "petle2" runs a Parallel.For whose iterations may stop the loop and add to shared totals. Any
 * other input starts a task from an async void method, printing thread ids to show where each part
 * runs. obliczenia supplies CPU-bound work for the first two demos.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Równoległe
{
  class Program
  {
    static double obliczenia(double argument)
    {
      // Repeats Asin(Sin(x)) 300 times purely to burn CPU time; for inputs in [0, 1), as
      // NextDouble gives, each round returns roughly the same value.
      for (int i=0; i<300; i++)
        argument = Math.Asin(Math.Sin(argument));
      return argument;
    }
    static void Main_Pętle(string[] args)
    {
      Random r = new Random();
      int dataCount = 10000;
      double[] dane = new double[dataCount];
      for (int i=0; i<dane.Length; i++)
        dane[i] = r.NextDouble();
      Console.WriteLine("Liczba procesorów: "+Environment.ProcessorCount);
      int m = 100;
      int start, end, durationSeq, durationPar;
      double[] wyniki = new double[dataCount];
      start = Environment.TickCount;
      for (int i=0; i<m; i++)
        for (int j=0; j<dane.Length; j++)
        wyniki[j] = obliczenia(dane[j]);
      end = Environment.TickCount;  
      durationSeq = end - start;
      Console.WriteLine("Czas obliczeń sekw.: "+durationSeq+" ms");

      // Each index writes only its own slot of wyniki, so concurrent iterations never share an
      // element.
      Action <int> compute = (i) => 
        { 
          wyniki[i] = obliczenia(dane[i]); 
        };
      start = Environment.TickCount;
      for (int i=0; i<m; i++)
        Parallel.For(0, dane.Length, compute);
      end = Environment.TickCount;  
      durationPar = end - start;
      Console.WriteLine("Czas obliczeń równ.: "+durationPar+" ms");
      // TickCount has coarse resolution, so a very short parallel run can measure 0 ms, making the
      // ratio infinite or NaN.
      Console.WriteLine("\"Przyspieszenie\": "+((double)durationSeq/durationPar));
    }  
    static void Main_Pętle2(string[] args)
    {
      // Random.Shared can be called from many threads at once, unlike a plain Random instance.
      Random r = Random.Shared;
      long suma = 0;
      long licznik = 0;
      Action<int, ParallelLoopState> compute = (i, stanPętli) =>
        {
          string s = "";
          int n = r.Next(7);
          if (n==0)
          {
            Console.WriteLine("Stop");
            s += "Stop; ";
            // Stop prevents new iterations from starting, but iterations already running still
            // finish and print.
            stanPętli.Stop();
          }
          if (n%2==0) 
          {
            s += n+"; ";
            /*fikcyjny dłuuuugi algorytm, aby coś zajmowało jakąś chwilę*/
            obliczenia(n);
            // Interlocked keeps the concurrent additions from losing updates.
            Interlocked.Add(ref suma, n);
            Interlocked.Increment(ref licznik);
          }
          else
            s += "["+n+"]; ";
          Console.WriteLine(String.Format("{0} {1} {2} {3}", n, licznik, suma, s));
        };
      int start = Environment.TickCount;
      Parallel.For(0, 1000, compute);
      int end = Environment.TickCount;
      Console.WriteLine("Duration: "+(end-start)+" ms");
      Console.ReadLine();
    }

    static Task<long> ZróbCośAsync(object argument)
    {
      Func<object,long> akcja = (arg) =>
      { 
        Console.WriteLine("Początek działania akcji - "+arg+", "+Thread.CurrentThread.ManagedThreadId);
        Thread.Sleep(500);
        Console.WriteLine("Koniec działania akcji - "+arg+", "+Thread.CurrentThread.ManagedThreadId);
        return DateTime.Now.Ticks;
      };
      // The task is created unstarted, then Start queues it to the thread pool, so this method
      // returns before the 500 ms sleep ends.
      Task<long> t = new Task<long>(akcja, argument);
      t.Start();
      Console.WriteLine("ZróbCośAsync kończone, "+Thread.CurrentThread.ManagedThreadId);
      return t;
    }
    /// <summary>
    /// Being async void, it cannot be awaited, so Main prints "Main stop" while the task is still
    /// sleeping.
    /// </summary>
    static async void _Main()
    {
      Task<long> t = ZróbCośAsync("zadanie-metoda");
      Console.WriteLine("Metoda została uruchomiona, "+Thread.CurrentThread.ManagedThreadId);
      
      // In a console app the code after await can resume on a thread-pool thread, so the printed
      // id may differ.
      long wynik = await t;
      Console.WriteLine("Zadanie: "+wynik+", "+Thread.CurrentThread.ManagedThreadId);
      Console.ReadLine();
    }
    static void Main(string[] args)
    {
      if (args.Length>0 && args[0]=="petle") { Main_Pętle(args); return; }
      if (args.Length>0 && args[0]=="petle2") { Main_Pętle2(args); return; }
      Console.WriteLine("Main start: "+Thread.CurrentThread.ManagedThreadId);
      _Main();
      Console.WriteLine("Main stop: "+Thread.CurrentThread.ManagedThreadId);
      Console.ReadLine();
    }  
  }
}
