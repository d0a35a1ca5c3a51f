/*
 * Turns a flat list of recognized text regions into ordered lines with paragraph flags, and
 * renders them as a string. The constructor keeps the regions as given and builds Lines at once.
 * Regions are sorted by vertical centre and chained into line groups by vertical overlap. Each
 * line is ordered left to right, and each line after the first is flagged when it starts a
 * paragraph. GetText and ToString only read Lines, so all layout work happens once, at
 * construction.
 */
using SkiaSharp;
using System.Text;

namespace VelveVik.OCR;

public sealed class OCRResult
{
    private const float SameLineOverlap = 0.5f;
    private const float DefaultLineGap = 0.35f;
    private const float ParagraphGapMargin = 0.35f;
    /// <summary>
    /// A height ratio at or above this marks two neighbouring lines as different styles: such pairs
    /// start a paragraph and are left out of the line-gap estimate.
    /// </summary>
    private const float ParagraphHeightRatio = 1.6f;

    public IReadOnlyList<OCRTextRegion> Regions { get; }

    public IReadOnlyList<OCRTextLine> Lines { get; }

    public OCRResult(IReadOnlyList<OCRTextRegion> regions)
    {
        Regions = regions;
        Lines = GroupLines(regions);
    }

    /// <summary>
    /// singleLine joins all lines with spaces and ignores separateParagraphs; otherwise lines are
    /// separated by newlines, with an extra blank line before each paragraph-starting line.
    /// </summary>
    public string GetText(bool singleLine = false, bool separateParagraphs = true)
    {
        if (singleLine)
        {
            return string.Join(" ", Lines.Select(line => line.Text));
        }

        StringBuilder text = new StringBuilder();

        foreach (OCRTextLine line in Lines)
        {
            // The length check keeps the first line from ever getting a leading newline or blank
            // line.
            if (text.Length > 0)
            {
                text.Append(Environment.NewLine);

                if (separateParagraphs && line.StartsParagraph)
                {
                    text.Append(Environment.NewLine);
                }
            }

            text.Append(line.Text);
        }

        return text.ToString();
    }

    public override string ToString()
    {
        return GetText();
    }

    private static List<OCRTextLine> GroupLines(IReadOnlyList<OCRTextRegion> regions)
    {
        List<List<OCRTextRegion>> groups = new List<List<OCRTextRegion>>();

        // Sorting by centre means each region is compared only with the newest group; a region
        // that fails the overlap test starts a new group, and earlier groups are never reopened.
        foreach (OCRTextRegion region in regions.OrderBy(region => region.Bounds.MidY))
        {
            List<OCRTextRegion>? lastGroup = groups.LastOrDefault();
            if (lastGroup != null && IsSameLine(lastGroup, region))
            {
                lastGroup.Add(region);
            }
            else
            {
                groups.Add([region]);
            }
        }

        return MarkParagraphs(groups.Select(CreateLine).ToList());
    }

    private static OCRTextLine CreateLine(List<OCRTextRegion> group)
    {
        List<OCRTextRegion> regions = group.OrderBy(region => region.Bounds.Left).ToList();
        string text = string.Join(" ", regions.Select(region => region.Text));

        SKRect bounds = regions[0].Bounds;

        foreach (OCRTextRegion region in regions)
        {
            bounds.Union(region.Bounds);
        }

        // The median resists one oversized box: heights 10, 12, 14 and 30 give 13 rather than the
        // mean of 16.5.
        float height = Median(regions.Select(region => region.Bounds.Height));

        return new OCRTextLine(text, bounds, height, false);
    }

    private static bool IsSameLine(List<OCRTextRegion> line, OCRTextRegion region)
    {
        // The group's extent grows as regions join, so later regions are tested against its
        // combined top and bottom. Example: a group spanning 10..30 and a region spanning 22..40
        // overlap by 8. The shorter height is 18, and 8 is below 9, so the region starts a new
        // line.
        float top = line.Min(item => item.Bounds.Top);
        float bottom = line.Max(item => item.Bounds.Bottom);
        float overlap = Math.Min(bottom, region.Bounds.Bottom) - Math.Max(top, region.Bounds.Top);
        float height = Math.Min(bottom - top, region.Bounds.Height);

        return height > 0 && overlap >= height * SameLineOverlap;
    }

    private static List<OCRTextLine> MarkParagraphs(List<OCRTextLine> lines)
    {
        if (lines.Count < 2)
        {
            return lines;
        }

        float lineGap = GetLineGap(lines);
        List<OCRTextLine> paragraphLines = new List<OCRTextLine>([lines[0]]);

        for (int i = 1; i < lines.Count; i++)
        {
            OCRTextLine previous = lines[i - 1];
            OCRTextLine current = lines[i];
            float height = Math.Min(previous.Height, current.Height);

            // The gap limit is the larger of twice the typical gap and the typical gap plus the
            // margin. With a typical gap of 0.2 the limit is 0.55, so a 12-pixel gap between
            // 20-pixel lines (0.6) starts a paragraph. A large height change or no horizontal
            // overlap also starts one; a zero height never does.
            bool startsParagraph = height > 0 && (GetGap(previous, current) / height > Math.Max(lineGap * 2, lineGap + ParagraphGapMargin) ||
                Math.Max(previous.Height, current.Height) / height >= ParagraphHeightRatio ||
                !OverlapsHorizontally(previous, current));

            paragraphLines.Add(current with { StartsParagraph = startsParagraph });
        }

        return paragraphLines;
    }

    private static float GetLineGap(List<OCRTextLine> lines)
    {
        List<float> gaps = new List<float>();

        for (int i = 1; i < lines.Count; i++)
        {
            OCRTextLine previous = lines[i - 1];
            OCRTextLine current = lines[i];
            float height = Math.Min(previous.Height, current.Height);

            if (height > 0 && Math.Max(previous.Height, current.Height) / height < ParagraphHeightRatio && OverlapsHorizontally(previous, current))
            {
                gaps.Add(Math.Max(GetGap(previous, current), 0) / height);
            }
        }

        if (gaps.Count < 2)
        {
            return DefaultLineGap;
        }

        gaps.Sort();

        // Takes the lower quartile of the sorted ratios (index 1 of five), so a few paragraph gaps
        // do not inflate the typical line spacing.
        return gaps[(gaps.Count - 1) / 4];
    }

    private static float GetGap(OCRTextLine upper, OCRTextLine lower)
    {
        return lower.Bounds.Top - upper.Bounds.Bottom;
    }

    private static bool OverlapsHorizontally(OCRTextLine a, OCRTextLine b)
    {
        return Math.Min(a.Bounds.Right, b.Bounds.Right) > Math.Max(a.Bounds.Left, b.Bounds.Left);
    }

    private static float Median(IEnumerable<float> values)
    {
        List<float> sorted = values.Order().ToList();
        int middle = sorted.Count / 2;

        if (sorted.Count % 2 == 1)
        {
            return sorted[middle];
        }

        return (sorted[middle - 1] + sorted[middle]) / 2;
    }
}
