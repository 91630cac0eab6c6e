// Part of the OpenCV stand-in (see OpenCV.cs): the Haar cascade object detector. It reads OpenCV's
// cascade XML (stump-based HAAR cascades such as Debian's haarcascade_eye.xml), slides the cascade's
// window over an image pyramid with integral images, normalises each window by its standard
// deviation, runs the stages against their thresholds and groups the hits as cvHaarDetectObjects does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace OpenCV
{
	/// <summary>
	/// Loads HAAR cascades whose weak classifiers are single splits from cascade XML. DetectObjects
	/// then scans a one-channel image at scales growing by scaleFactor, and tests each window
	/// against the stages using integral images normalised by the window's standard deviation.
	/// Group clusters the hits and averages each cluster.
	/// </summary>
	public sealed class CvHaarClassifierCascade
	{
		private struct Feature
		{
			public int[] Rects;	// x, y, w, h per rectangle
			public double[] Weights;
		}

		private struct WeakClassifier
		{
			public int FeatureIndex;
			public double Threshold;
			public double Left;
			public double Right;
		}

		private struct Stage
		{
			public double Threshold;
			public WeakClassifier[] Classifiers;
		}

		private int m_width;
		private int m_height;
		private Stage[] m_stages;
		private Feature[] m_features;

		public static CvHaarClassifierCascade Load(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			XmlNode cascade = doc.SelectSingleNode("/opencv_storage/cascade");
			// Only HAAR cascades are accepted here, whereas OpenCV also loads LBP cascades from
			// the same XML format.
			if (cascade == null || cascade.SelectSingleNode("featureType").InnerText.Trim() != "HAAR")
				throw new NotSupportedException("Not an OpenCV HAAR cascade: " + path);
			CvHaarClassifierCascade result = new CvHaarClassifierCascade();
			result.m_width = int.Parse(cascade.SelectSingleNode("width").InnerText.Trim());
			result.m_height = int.Parse(cascade.SelectSingleNode("height").InnerText.Trim());
			List<Stage> stages = new List<Stage>();
			foreach (XmlNode stageNode in cascade.SelectNodes("stages/_"))
			{
				Stage stage = new Stage();
				stage.Threshold = ParseNumbers(stageNode.SelectSingleNode("stageThreshold").InnerText)[0];
				List<WeakClassifier> classifiers = new List<WeakClassifier>();
				foreach (XmlNode weak in stageNode.SelectNodes("weakClassifiers/_"))
				{
					double[] node = ParseNumbers(weak.SelectSingleNode("internalNodes").InnerText);
					double[] leaves = ParseNumbers(weak.SelectSingleNode("leafValues").InnerText);
					// OpenCV also evaluates weak classifiers that are trees of several splits;
					// this stub throws for them instead.
					if (node.Length != 4 || leaves.Length != 2)
						throw new NotSupportedException("Only stump-based cascades are supported.");
					WeakClassifier classifier = new WeakClassifier();
					classifier.FeatureIndex = (int)node[2];
					classifier.Threshold = node[3];
					classifier.Left = leaves[0];
					classifier.Right = leaves[1];
					classifiers.Add(classifier);
				}
				stage.Classifiers = classifiers.ToArray();
				stages.Add(stage);
			}
			result.m_stages = stages.ToArray();
			List<Feature> features = new List<Feature>();
			foreach (XmlNode featureNode in cascade.SelectNodes("features/_"))
			{
				// The tilted flag of a feature is not read, so a tilted feature is summed as an
				// upright rectangle here, unlike OpenCV, which evaluates it with a rotated
				// integral image.
				XmlNodeList rects = featureNode.SelectNodes("rects/_");
				Feature feature = new Feature();
				feature.Rects = new int[rects.Count * 4];
				feature.Weights = new double[rects.Count];
				for (int i = 0; i < rects.Count; i++)
				{
					double[] r = ParseNumbers(rects[i].InnerText);
					for (int k = 0; k < 4; k++)
						feature.Rects[i * 4 + k] = (int)r[k];
					feature.Weights[i] = r[4];
				}
				features.Add(feature);
			}
			result.m_features = features.ToArray();
			return result;
		}

		private static double[] ParseNumbers(string text)
		{
			string[] parts = text.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			double[] numbers = new double[parts.Length];
			for (int i = 0; i < parts.Length; i++)
				numbers[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
			return numbers;
		}

		/// <summary>
		/// Finds the objects in a one-channel image: the windows that pass every stage, over scales
		/// growing by scaleFactor from minSize, grouped; groups of minNeighbors hits or fewer are dropped.
		/// </summary>
		public CvRect[] DetectObjects(CvImageWrapper gray, double scaleFactor, int minNeighbors, CvSize minSize)
		{
			List<CvRect> hits = new List<CvRect>();
			for (double factor = 1; ; factor *= scaleFactor)
			{
				int sw = (int)Math.Round(gray.Width / factor);
				int sh = (int)Math.Round(gray.Height / factor);
				if (sw < m_width || sh < m_height)
					break;
				if (m_width * factor < minSize.width || m_height * factor < minSize.height)
					continue;
				long[] sum;
				double[] sqSum;
				Integrate(Resize(gray, sw, sh), sw, sh, out sum, out sqSum);
				int step = factor > 2 ? 1 : 2;
				for (int y = 0; y + m_height <= sh; y += step)
					for (int x = 0; x + m_width <= sw; x += step)
						if (Classify(sum, sqSum, sw + 1, x, y))
							hits.Add(new CvRect((int)Math.Round(x * factor), (int)Math.Round(y * factor),
								(int)Math.Round(m_width * factor), (int)Math.Round(m_height * factor)));
			}
			return Group(hits, minNeighbors, 0.2);
		}

		private static byte[] Resize(CvImageWrapper src, int w, int h)
		{
			byte[] data = src.Data;
			if (w == src.Width && h == src.Height)
				return data;
			byte[] dst = new byte[w * h];
			double sx = (double)src.Width / w;
			double sy = (double)src.Height / h;
			for (int y = 0; y < h; y++)
			{
				double fy = Math.Max((y + 0.5) * sy - 0.5, 0);
				int y0 = Math.Min((int)fy, src.Height - 1);
				int y1 = Math.Min(y0 + 1, src.Height - 1);
				double ay = fy - y0;
				for (int x = 0; x < w; x++)
				{
					double fx = Math.Max((x + 0.5) * sx - 0.5, 0);
					int x0 = Math.Min((int)fx, src.Width - 1);
					int x1 = Math.Min(x0 + 1, src.Width - 1);
					double ax = fx - x0;
					double top = data[y0 * src.Width + x0] * (1 - ax) + data[y0 * src.Width + x1] * ax;
					double bottom = data[y1 * src.Width + x0] * (1 - ax) + data[y1 * src.Width + x1] * ax;
					dst[y * w + x] = (byte)(top * (1 - ay) + bottom * ay + 0.5);
				}
			}
			return dst;
		}

		private static void Integrate(byte[] img, int w, int h, out long[] sum, out double[] sqSum)
		{
			int stride = w + 1;
			sum = new long[stride * (h + 1)];
			sqSum = new double[stride * (h + 1)];
			for (int y = 0; y < h; y++)
			{
				long rowSum = 0;
				double rowSq = 0;
				for (int x = 0; x < w; x++)
				{
					int v = img[y * w + x];
					rowSum += v;
					rowSq += v * v;
					sum[(y + 1) * stride + x + 1] = sum[y * stride + x + 1] + rowSum;
					sqSum[(y + 1) * stride + x + 1] = sqSum[y * stride + x + 1] + rowSq;
				}
			}
		}

		private static long RectSum(long[] sum, int stride, int x, int y, int w, int h)
		{
			return sum[(y + h) * stride + x + w] - sum[y * stride + x + w] - sum[(y + h) * stride + x] + sum[y * stride + x];
		}

		private bool Classify(long[] sum, double[] sqSum, int stride, int x, int y)
		{
			// Standard deviation over the window less a one-pixel border, as OpenCV normalises.
			int nw = m_width - 2;
			int nh = m_height - 2;
			int nx = x + 1;
			int ny = y + 1;
			double area = nw * nh;
			double s = RectSum(sum, stride, nx, ny, nw, nh);
			double sq = sqSum[(ny + nh) * stride + nx + nw] - sqSum[ny * stride + nx + nw] - sqSum[(ny + nh) * stride + nx] + sqSum[ny * stride + nx];
			double norm = area * sq - s * s;
			norm = norm > 0 ? Math.Sqrt(norm) : 1;
			foreach (Stage stage in m_stages)
			{
				double stageSum = 0;
				foreach (WeakClassifier weak in stage.Classifiers)
				{
					Feature feature = m_features[weak.FeatureIndex];
					double value = 0;
					for (int i = 0; i < feature.Weights.Length; i++)
					{
						int[] r = feature.Rects;
						value += feature.Weights[i] * RectSum(sum, stride, x + r[i * 4], y + r[i * 4 + 1], r[i * 4 + 2], r[i * 4 + 3]);
					}
					stageSum += value / norm < weak.Threshold ? weak.Left : weak.Right;
				}
				if (stageSum < stage.Threshold)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Clusters similar rectangles, keeps the clusters of more than minNeighbors and returns their averages.
		/// </summary>
		private static CvRect[] Group(List<CvRect> rects, int minNeighbors, double eps)
		{
			int[] label = new int[rects.Count];
			for (int i = 0; i < rects.Count; i++)
				label[i] = i;
			for (int i = 0; i < rects.Count; i++)
				for (int j = 0; j < i; j++)
					if (Similar(rects[i], rects[j], eps))
					{
						int a = Root(label, i);
						int b = Root(label, j);
						if (a != b)
							label[a] = b;
					}
			Dictionary<int, double[]> clusters = new Dictionary<int, double[]>();
			for (int i = 0; i < rects.Count; i++)
			{
				int root = Root(label, i);
				double[] c;
				if (!clusters.TryGetValue(root, out c))
					clusters[root] = c = new double[5];
				c[0] += rects[i].x;
				c[1] += rects[i].y;
				c[2] += rects[i].width;
				c[3] += rects[i].height;
				c[4]++;
			}
			// OpenCV's grouping also drops a kept rectangle that lies inside a larger kept one;
			// this stub returns every cluster average that passes minNeighbors.
			List<CvRect> result = new List<CvRect>();
			foreach (double[] c in clusters.Values)
				if (c[4] > minNeighbors)
					result.Add(new CvRect((int)Math.Round(c[0] / c[4]), (int)Math.Round(c[1] / c[4]),
						(int)Math.Round(c[2] / c[4]), (int)Math.Round(c[3] / c[4])));
			return result.ToArray();
		}

		private static int Root(int[] label, int i)
		{
			while (label[i] != i)
				i = label[i];
			return i;
		}

		private static bool Similar(CvRect a, CvRect b, double eps)
		{
			double delta = eps * (Math.Min(a.width, b.width) + Math.Min(a.height, b.height)) * 0.5;
			return Math.Abs(a.x - b.x) <= delta && Math.Abs(a.y - b.y) <= delta &&
				Math.Abs(a.x + a.width - b.x - b.width) <= delta && Math.Abs(a.y + a.height - b.y - b.height) <= delta;
		}
	}
}
