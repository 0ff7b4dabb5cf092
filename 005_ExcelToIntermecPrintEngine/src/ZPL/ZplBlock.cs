/*
 * Renders one laid-out block as ZPL: its formatted text, drawn once or several times, followed by
 * its bottom border. The converter supplies position, size and border width already in dots. The
 * shared config supplies the culture and the font mapper, whose scale factor must be set before
 * ToZplString runs.
 */
using System;
using System.Text;
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Cells;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Enums;

namespace ExcelToIntermecPrintEngine.ZPL
{
    internal class ZplBlock
    {
        /// <summary>
        /// Dash length in dots; each dash is followed by a gap of the same length.
        /// </summary>
        private const int DashLength = 12;
        private readonly int _xOffset;
        private readonly int _yOffset;
        private readonly int _width;
        private readonly int _height;
        private readonly int _borderWidth;
        private readonly Cell _cell;
        private readonly ZplConfig _config;

        public ZplBlock(int xOffsetInDots, int yOffsetInDots, int widthInDots, int rowHeightInDots, int borderWidthInDots, Cell cell, ZplConfig config)
        {
            _xOffset = xOffsetInDots;
            _yOffset = yOffsetInDots;
            _width = widthInDots;
            _height = rowHeightInDots;
            _borderWidth = borderWidthInDots;
            _cell = cell;
            _config = config;
        }

        public string ToZplString()
        {
            var commandBuilder = new StringBuilder();

            // Newlines become \&, which ZPL field blocks read as a line break.
            var cellValue = _cell.GetFormattedValue(_config.Culture).Replace("\n", "\\&");
            var fontHeight = _config.FontMapper.GetHeight(_cell.Format.Font);
            if (!string.IsNullOrEmpty(cellValue))
            {
                var lowerTextMargin = 0;
                // When the row is shorter than the font, the margin goes negative and lifts the
                // text. For example, height 20 with font height 30 starts the text at y + 1 − 10.
                if (_height < fontHeight)
                {
                    lowerTextMargin = _height - fontHeight;
                }

                var zplJustification = GetJustification();

                // Bold is imitated by drawing the same field several times at shifted x positions.
                // Regular text gets one pass at +1, bold under 30 points gets +1 and +2, from 30
                // points 0 to 2, and from 50 points 0 to 3.
                int[] offsets = new int[] { 1 };
                if (_cell.Format.Font.Style == FontStyle.Bold)
                {
                    if (_cell.Format.Font.Size >= 50)
                    {
                        offsets = new int[] { 0, 1, 2, 3 };
                    }
                    else if (_cell.Format.Font.Size >= 30)
                    {
                        offsets = new int[] { 0, 1, 2 };
                    }
                    else
                    {
                        offsets = new int[] { 1, 2 };
                    }
                }

                for (int i = 0; i < offsets.Length; i++)
                {
                    commandBuilder.AppendLine($"^A0N,{fontHeight}");
                    // Wrapped text uses a field block that allows up to 9999 lines. Unwrapped
                    // left-aligned text uses a text block sized to the cell. Other alignments use
                    // a one-line justified field block. Subtracting 2 dots from width and height
                    // keeps the text inset from the edges.
                    if (_cell.Format.WrapText)
                    {
                        commandBuilder.AppendLine($"^FO{_xOffset + offsets[i]},{_yOffset + 1 + lowerTextMargin}^FB{_width - 2},9999,0,{zplJustification}^FD{cellValue}^FS");
                    }
                    else if (_cell.HAlignment == HorizontalAlignment.Left)
                    {
                        commandBuilder.AppendLine($"^FO{_xOffset + offsets[i]},{_yOffset + 1 + lowerTextMargin}^TBN,{_width - 2},{_height - 2}^FD{cellValue}^FS");
                    }
                    else
                    {
                        commandBuilder.AppendLine($"^FO{_xOffset + offsets[i]},{_yOffset + 1 + lowerTextMargin}^FB{_width - 2},1,0,{zplJustification}^FD{cellValue}^FS");
                    }
                }
            }

            // The border is drawn even when there is no text, which is how the converter's
            // border-only blocks print.
            var borderCommand = GetBottomBorder();
            if (!string.IsNullOrEmpty(borderCommand))
            {
                commandBuilder.AppendLine(borderCommand);
            }

            return commandBuilder.ToString();
        }

        private string GetJustification()
        {
            // Any alignment other than left, center or right falls back to "L".
            var justification = "L";
            switch (_cell.HAlignment)
            {
                case HorizontalAlignment.Left:
                    justification = "L";
                    break;
                case HorizontalAlignment.Center:
                    justification = "C";
                    break;
                case HorizontalAlignment.Right:
                    justification = "R";
                    break;
            }

            return justification;
        }

        private string GetBottomBorder()
        {
            var command = string.Empty;

            switch (_cell.Format.BorderStyle)
            {
                case BottomBorderStyle.Solid:
                    // Solid lines are 1 dot high and sit 2 dots above the block's bottom. Double
                    // draws two lines, 3 and 1 dots above the bottom, with a 1-dot gap between
                    // them, and appends both onto one output line.
                    command = $"^FO{_xOffset},{_yOffset + _height - 2}^GB{_borderWidth},{1},B,0^FS";
                    break;
                case BottomBorderStyle.Double:
                    command = $"^FO{_xOffset},{_yOffset + _height - 3}^GB{_borderWidth},{1},B,0^FS";
                    command += $"^FO{_xOffset},{_yOffset + _height - 1}^GB{_borderWidth},{1},B,0^FS";
                    break;
                case BottomBorderStyle.Dashed:
                    int offset = 0;
                    StringBuilder dashedBorderBuilder = new StringBuilder();
                    // Dashes cover _width, the block width. For example, a 50-dot block gets
                    // dashes starting at 0, 24 and 48.
                    while (offset < _width)
                    {
                        dashedBorderBuilder.AppendLine($"^FO{_xOffset + offset},{_yOffset + _height - 2}^GB{DashLength},{1},B,0^FS");
                        offset += (DashLength * 2);
                    }

                    command = dashedBorderBuilder.ToString();
                    break;
            }

            return command;
        }
    }
}
