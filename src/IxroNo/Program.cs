/*
 * Reads every named option, checks the command and what it needs, then runs one tool per command.
 * Convert hands the whole job to ImageConverter, and combine writes its merged image itself. The
 * frame operations, param and perf each produce an image and a header, and these are written at
 * the end in the file type of the first input. Any exception is caught and reported as one line on
 * standard error. The exit code is 0 on success and 1 on a usage error, a failed run or an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValleVik;
using ValleVik.Common;
using ValleVik.Curve;
using ValleVik.Image;
using ValleVik.Image.Masks;
using ValleVik.Modeling;
using ValleVik.ROI;

namespace IxroNo
{
	/// <summary>
	/// The start of ixrono: the first word that is not an option is the command, the rest are files.
	/// Each command sets up one tool, runs it and writes its result in the first input's format.
	/// </summary>
	public static class Program
	{
		const string Usage = "usage: ixrono select|sum|avg|int|min|max <img> [--frames first last] [-u min|s] -o <out>\n" +
			"       ixrono combine <img> <img>... -o <out>\n" +
			"       ixrono convert <img>... [--reg <img>] -o <outdir>\n" +
			"       ixrono param <img> --fit <name> [--model <name>] [--input <plasma curve>] [-p <index>] [--mask <roi|img>] -o <out>\n" +
			"       ixrono perf <img> --input <blood curve> [--tissue Brain|Muscle|Adipose|Tumor] [--start <s>] -o <out>";

		/// <summary>
		/// Maps each frame-operation command word to its ImageCalculator operation; the keys also
		/// choose which commands take the ImageCalculator path. Lookup is case-sensitive, so "Sum"
		/// is rejected.
		/// </summary>
		static readonly Dictionary<string, ImageCalculator.FrameOperation> Operations = new Dictionary<string, ImageCalculator.FrameOperation> {
			{ "select", ImageCalculator.FrameOperation.NoOperation },
			{ "sum", ImageCalculator.FrameOperation.FrameSum },
			{ "avg", ImageCalculator.FrameOperation.FrameAverage },
			{ "int", ImageCalculator.FrameOperation.FrameIntegral },
			{ "min", ImageCalculator.FrameOperation.FrameMinimum },
			{ "max", ImageCalculator.FrameOperation.FrameMaximum },
		};

		public static int Main(string[] args)
		{
			ArgumentParser parser = new ArgumentParser(args);
			string output, reg, fitName, modelName, input, maskName, tissue, unit;
			int first, last, index;
			float start;
			// Named options are read first; the command and the files come from what GetRemaining
			// returns afterwards.
			parser.GetParameterString("o", out output);
			parser.GetParameterString("reg", out reg);
			parser.GetParameterString("fit", out fitName);
			parser.GetParameterString("model", out modelName);
			parser.GetParameterString("input", out input);
			parser.GetParameterString("mask", out maskName);
			parser.GetParameterString("tissue", out tissue);
			parser.GetParameterString("u", out unit);
			bool frames = parser.GetParameterInt("frames", out first, out last);
			bool indexGiven = parser.GetParameterInt("p", out index);
			bool startGiven = parser.GetParameterFloat("start", out start);
			IList<string> rest = parser.GetRemaining();
			// An empty remainder leaves command null, which the next check rejects.
			string command = rest.Count > 0 ? rest[0] : null;
			List<string> files = rest.Skip(1).ToList();

			if (command == null || (!Operations.ContainsKey(command) && command != "combine" && command != "convert" && command != "param" && command != "perf")) {
				Console.Error.WriteLine(Usage);
				return 1;
			}
			// A numeric option whose value does not parse, or a word left over that looks like an option.
			if ((!frames && args.Contains("--frames", StringComparer.OrdinalIgnoreCase)) || (!indexGiven && args.Contains("-p", StringComparer.OrdinalIgnoreCase)) ||
				(!startGiven && args.Contains("--start", StringComparer.OrdinalIgnoreCase)) || files.Any(f => f.StartsWith("-"))) {
				Console.Error.WriteLine("ixrono " + command + ": unknown option or bad option value");
				Console.Error.WriteLine(Usage);
				return 1;
			}
			// Every command needs at least one file and -o; param also needs --fit, and perf also
			// needs --input.
			if (files.Count == 0 || output.Length == 0 || (command == "param" && fitName.Length == 0) || (command == "perf" && input.Length == 0)) {
				Console.Error.WriteLine("ixrono " + command + ": missing input file or option");
				Console.Error.WriteLine(Usage);
				return 1;
			}

			try {
				if (command == "convert") {
					// convert uses only the files, -o and --reg, and its success flag becomes the
					// exit code.
					ImageConverter converter = new ImageConverter { InputFileNames = files, OutputDirectory = output, RegistrationImage = reg, ProgressHandler = Progress };
					return converter.Run() ? 0 : 1;
				}
				// The first input's type sets the output format in every later branch, combine
				// included.
				ImageFile.ImageFileType type = ImageFile.GetFileType(files[0]);
				if (command == "combine") {
					// Every file is opened before combining, the first one included.
					ImageCombine combine = new ImageCombine { Images = files.Select(f => ImageFile.Open(f)).ToList() };
					if (!combine.Run()) {
						Console.Error.WriteLine("ixrono combine: the images differ in frame dimensions");
						return 1;
					}
					ImageFile.Create(combine.CombinedHeader, combine.CombinedImage, type).WriteFile(output);
					return 0;
				}

				ImageFile img = ImageFile.Open(files[0]);
				ImageHeader header;
				Image result;
				if (Operations.ContainsKey(command)) {
					ImageCalculator calc = new ImageCalculator { Img = img.Image, ImgHeader = img.Header, Operation = Operations[command] };
					// The unit is parsed only when -u is given; otherwise the calculator keeps its
					// own time unit.
					if (unit.Length > 0) calc.TUnit = TimeUnit.Parse(unit);
					// --frames bounds are inclusive: 2 and 5 give frames 2, 3, 4 and 5. A last
					// below first minus 1 makes the count negative, which Enumerable.Range rejects
					// with an exception that the catch reports.
					calc.Frames = frames ? Enumerable.Range(first, last - first + 1) : Enumerable.Range(0, img.Header.Dimensions.Frames);
					calc.Run();
					header = calc.OutputHeader;
					result = calc.OutputImage;
				}
				else if (command == "param") {
					// Create finds the fit by attribute name. Only a CustomFit gets a model, and
					// only a single-input compartment model receives the plasma curve read from
					// --input.
					SingleFitProcess fit = Create<SingleFitProcess>(fitName);
					if (fit is CustomFit) (fit as CustomFit).Model = Create<IModel>(modelName);
					if (fit is CustomFit && (fit as CustomFit).Model is SingleInputCompartmentModel)
						((fit as CustomFit).Model as SingleInputCompartmentModel).Ca = ReadCurve(input);
					ParametricImageCalculator calc = new ParametricImageCalculator { Image = img.Image, Header = img.Header, Fit = fit, ParameterIndex = index, ProgressHandler = Progress };
					if (maskName.Length > 0) calc.Mask = ReadMask(maskName, img.Header.Dimensions.FrameDimensions);
					calc.Run();
					result = calc.OutputImage;
					// Copies the input header but clears the data unit, and collapses all frame
					// times into the one span that GetTotalTime returns for every frame index.
					header = new GenericHeader(img.Header) { Dataunit = DataUnit.Unknown };
					header.FrameTimes = ImageUtilities.GetTotalTime(img.Header.FrameTimes, Enumerable.Range(0, img.Header.Dimensions.Frames));
				}
				else {
					ImgArg arg = new ImgArg { Blood = ReadCurve(input), PetImageFile = img, Inputs = Preset(tissue) };
					// Applied after Preset, so --start overrides the preset's start time.
					if (startGiven) arg.Inputs.StartTime = new TimeQuantity(start, TimeUnit.Second);
					arg.Run();
					result = arg.PerfusionImage;
					double s = arg.Inputs.StartTime.Convert(TimeUnit.Second);
					header = new GenericHeader(img.Header) { Dataunit = DataUnit.MillilitresPerDesilitreMinutes };
					// One frame from s to s plus the integration interval, in seconds: a start of
					// 30 and an interval of 120 give 30 to 150.
					header.FrameTimes = new StartEndTimeSeries(new[] { s }, new[] { s + arg.Inputs.IntegrationInterval.Convert(TimeUnit.Second) }, TimeUnit.Second);
				}
				// Taken from the result, so the header matches the written image even when its
				// frame count differs from the input's.
				header.Dimensions = result.Dimensions;
				ImageFile.Create(header, result, type).WriteFile(output);
				return 0;
			}
			catch (Exception e) {
				Console.Error.WriteLine("ixrono " + command + ": " + e.Message);
				return 1;
			}
		}

		/// <summary>
		/// Writes the progress to standard error on one line that each call overwrites.
		/// </summary>
		static void Progress(object sender, IOProgressEventArgs e)
		{
			// e.percent is scaled by 100 and truncated, so 0.457 prints "45 %"; the \r and the
			// missing newline keep it on one line.
			Console.Error.Write("\r" + (int)(e.percent * 100) + " %");
		}

		/// <summary>
		/// Makes the fit or model whose attribute carries the given name.
		/// </summary>
		static T Create<T>(string name)
		{
			// Checks each derived type of T and only the MemberAttributes declared on that type;
			// names match ignoring case, and the first match wins. Activator.CreateInstance needs
			// a public parameterless constructor.
			foreach (Type t in ComponentInfo.GetDerived(typeof(T)))
				foreach (MemberAttribute a in t.GetCustomAttributes(typeof(MemberAttribute), false))
					if (string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase))
						return (T)Activator.CreateInstance(t);
			// Main catches this and prints the message.
			throw new ArgumentException("no " + typeof(T).Name + " named '" + name + "'");
		}

		/// <summary>
		/// Reads the first curve of a curve file, with its times in seconds.
		/// </summary>
		static ITimeDataSeries ReadCurve(string fn)
		{
			TACTable curves = CurveFile.ReadFile(fn).Curves;
			// Only the first curve is used, with the table's unit, and its times are converted to
			// seconds.
			return new TimeDataSeries(new DataSeries(curves.GetValues()[0], curves.Unit),
				new TimeSeries(curves.GetTimeSeries().GetValues(TimeUnit.Second), TimeUnit.Second));
		}

		/// <summary>
		/// A mask from the first VOI of a ROI file, or from the nonzero voxels of a mask image.
		/// </summary>
		static IMask ReadMask(string fn, Dimensions d)
		{
			// One flag per voxel of a single frame.
			bool[] inside = new bool[d.FrameSize];
			if (ROIFile.ResolveFormat(fn) != ROIFile.FileType.Unknown) {
				byte[] m = new byte[d.FrameSize];
				// Only the first VOI is drawn into the byte buffer, and any nonzero byte counts as
				// inside.
				ROIFile.ReadFile(fn).VOIs[0].Fill(ref m, d);
				for (int i = 0; i < m.Length; i++) inside[i] = m[i] != 0;
			}
			else {
				int i = 0;
				// Only frame 0 is read; an exact zero is outside, and every other value, NaN
				// included, is inside.
				foreach (float v in ImageFile.Open(fn).Image.GetFrame(0)) inside[i++] = v != 0;
			}
			// Runs of voxels: +n inside, -n outside.
			List<int> runs = new List<int>();
			// Flags inside, inside, out, out, out, inside give runs 2, -3, 1.
			for (int i = 0, j; i < inside.Length; i = j) {
				// Empty body: j only advances to the end of the current run.
				for (j = i; j < inside.Length && inside[j] == inside[i]; j++) { }
				runs.Add(inside[i] ? j - i : i - j);
			}
			// The absolute run lengths add up to d.FrameSize.
			return new PackedMask(d, runs);
		}

		static ImgArg.InputValues Preset(string tissue)
		{
			// An empty tissue selects Brain, and lowercasing makes the match ignore case.
			switch (tissue.ToLowerInvariant()) {
				case "": case "brain": return ImgArg.InputValues.Brain;
				case "muscle": return ImgArg.InputValues.Muscle;
				case "adipose": return ImgArg.InputValues.Adipose;
				case "tumor": return ImgArg.InputValues.Tumor;
				// Main catches this and reports the message.
				default: throw new ArgumentException("unknown tissue '" + tissue + "'");
			}
		}
	}
}
