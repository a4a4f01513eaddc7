namespace WELRORA.WaferMapImportKlarf
{
	/// <summary>
	/// Column names of a KLARF 1.2 DefectRecordSpec record; the names are the tokens of the file
	/// (TESTED_WITH_SIGMA is this program's own column).
	/// </summary>
	public enum DefectRecordSpec
	{
		DEFECTID,
		X,
		Y,
		XREL,
		YREL,
		XINDEX,
		YINDEX,
		XSIZE,
		YSIZE,
		DEFECTAREA,
		DSIZE,
		CLASSNUMBER,
		TEST,
		CLUSTERNUMBER,
		ROUGHBINNUMBER,
		FINEBINNUMBER,
		REVIEWSAMPLE,
		IMAGECOUNT,
		IMAGELIST,
		SOURCEIMAGEID,
		SOURCESUBTYPE,
		TESTED_WITH_SIGMA
	}

	/// <summary>
	/// Column names of a KLARF 1.2 SummarySpec record.
	/// </summary>
	public enum SummarySpec
	{
		TESTNO,
		NDEFECT,
		DEFDENSITY,
		NDIE,
		NDEFDIE
	}

	/// <summary>
	/// TIFF 6.0 image classes as named in a TiffSpec record: bilevel, grayscale, palette colour,
	/// RGB full colour.
	/// </summary>
	public enum TiffClass
	{
		B,
		G,
		P,
		R
	}
}
