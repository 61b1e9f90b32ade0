// Plays the part of a COM client (VBA or VBScript), which can't run here: with no arguments it
// shows Version(); else it merges the inputs into the first argument, with page numbers.
//   example OUTPUT.pdf INPUT1.pdf INPUT2.pdf ...
public static class Program
{
	public static void Main(string[] args)
	{
		var pdf = new Pmerge.Pmerge();
		if (args.Length == 0)
		{
			pdf.Version();
			return;
		}
		for (int i = 1; i < args.Length; i++)
		{
			pdf.Add(args[i]);
		}
		pdf.OutPutDoc = args[0];
		pdf.CreatePageNumbers = true;
		pdf.Merge();
	}
}
