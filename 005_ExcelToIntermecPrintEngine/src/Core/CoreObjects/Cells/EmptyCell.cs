/*
 * A blank cell of a given width that keeps only its bottom border style; its font, format string
 * and value are all empty, so its formatted value is always an empty string.
 */
using System;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Enums;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Cells
{
    public class EmptyCell : Cell
    {
        public EmptyCell(Position position, int cellWidth, BottomBorderStyle borderStyle)
            : base(new CellFormat(false, HorizontalAlignment.Left, borderStyle, new Font(string.Empty, 0, FontStyle.Default), string.Empty), position, string.Empty, cellWidth)
        {
        }

        public override string GetFormattedValue(IFormatProvider cultureInfo) => this.Value;
    }
}
