/*
 * Merges update packages into a catalog and writes the result. The catalog is read with
 * PDKCatalogWriter, each package with DUPAddition, and each package's DataSet is merged into the
 * running catalog with TableOperations.MergeDataSet. The merged set is written to the second path
 * and the row counts are printed. The program returns 1 for too few arguments or for a package
 * that reads as null, and 0 otherwise.
 */
using System;
using System.Data;
using Utilities;
using Utilities.PDK;
using Writers;

namespace CatalogExample
{
	/// <summary>
	/// Reads a catalog, adds the given update packages to it and writes it back out.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("usage: CatalogExample <catalog in: .xml or .cab> <catalog out: .xml or .cab> [update package ...]");
				return 1;
			}

			DataSet dsCatalog = new PDKCatalogWriter().Read(args[0]);
			// Packages start at the third argument, so with exactly two arguments the catalog is
			// read and written back without any merge.
			for (int i = 2; i < args.Length; i++)
			{
				DataSet dsPackage = new DUPAddition().Read(args[i]);
				if (dsPackage == null)
				{
					Console.WriteLine("could not read update package " + args[i]);
					return 1;
				}
				// MergeDataSet returns a new copy rather than changing dsCatalog, so the result
				// must be assigned back.
				dsCatalog = TableOperations.MergeDataSet(dsCatalog, dsPackage, true);
			}

			new PDKCatalogWriter(dsCatalog).Write(args[1]);
			Console.WriteLine("wrote {0}: {1} bundles, {2} components, {3} inventory entries", args[1],
				dsCatalog.Tables[PDKTableRelations.BundlesTableName].Rows.Count,
				dsCatalog.Tables[PDKTableRelations.FileInfoTableName].Rows.Count,
				dsCatalog.Tables[PDKTableRelations.InvColTableName].Rows.Count);
			return 0;
		}
	}
}
