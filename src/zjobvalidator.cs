/*
 * Validates an XPS job file named on the command line and reports the outcome over a named pipe
 * derived from the file name. Each part is checked against expected content types per extension
 * and a list of permitted relationship types. The document is then loaded and rewritten into a
 * temporary XPS file, so parse failures surface as exceptions. Any exception turns the four-byte
 * result from zeros into 255s. The result goes to the pipe if it opens, and the input file is then
 * deleted.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Runtime.InteropServices;

public class zjobvalidator
{
   [STAThread]
   static int Main(string[] args)
   {
        string pipe_name = "\\\\.\\pipe\\";

        try {
          // Keeps only the text after the last backslash, so C:\jobs\a.xps gives \\.\pipe\a.xps;
          // with no argument, args[0] throws and the usage path returns 0.
          pipe_name += args[0].Substring(args[0].LastIndexOf('\\') + 1);
        }
        catch(Exception e) {
            Console.Out.WriteLine(e.Message);
            Console.Out.WriteLine("Usage : zjobvalidator 'Xpsfile'\n");
            return 0;
        }


//      Create XPS file for output
      string tmpfile =  Path.GetTempFileName();
      XpsDocument xpsDoc = new XpsDocument(tmpfile, FileAccess.Write);  
      StringCollection NormalRelTypes = new StringCollection();
      // Maps a file extension to the content type a part with that extension must carry;
      // StringDictionary keys are case-insensitive, so .PNG matches png.
      StringDictionary MimeType = new StringDictionary();

       MimeType.Add("fpage",
                "application/vnd.ms-package.xps-fixedpage+xml");
       MimeType.Add("fdoc",
                "application/vnd.ms-package.xps-fixeddocument+xml");
       MimeType.Add("fdseq",
                "application/vnd.ms-package.xps-fixeddocumentsequence+xml");

       // Image part type and its extensions
       MimeType.Add("jpeg","image/jpeg");
       MimeType.Add("jpg", "image/jpeg");
       MimeType.Add("png", "image/png");

       // ECMA282 part types and their corresponding extension
       MimeType.Add("rels",
                "application/vnd.openxmlformats-package.relationships+xml");
       MimeType.Add("xaml",
                "application/xml");
       MimeType.Add("struct",
                "application/vnd.ms-package.xps-documentstructure+xml");
       MimeType.Add("frag",
                "application/vnd.ms-package.xps-storyfragments+xml");
       MimeType.Add("odttf",
                "application/vnd.ms-package.obfuscated-opentype");
       MimeType.Add("tif",
                "image/tiff");
       MimeType.Add("wdp",
                "image/vnd.ms-photo");
       MimeType.Add("ttf",
                "application/vnd.ms-opentype");

       //
       // Digital signature part types relationship types and
       // their corresponding extensions.
       //

       MimeType.Add("cer",
                "application/vnd.openxmlformats-package.digital-signature-certificate");
       MimeType.Add("psdsor",
                "application/vnd.openxmlformats-package.digital-signature-origin");
       MimeType.Add("psdsxs",
                "application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml");

       //
       //ICC profile part type and its corresponding extension.
       //
       MimeType.Add("icc",
                "application/vnd.ms-color.iccprofile");

       // Relationship types allowed on any non-relationship part; any other type fails the whole
       // job.
       NormalRelTypes.Add("http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties");
       NormalRelTypes.Add("http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/signature");
       NormalRelTypes.Add("http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/certificate");
       NormalRelTypes.Add("http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/origin");
       NormalRelTypes.Add("http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail");
       NormalRelTypes.Add("http://schemas.microsoft.com/xps/2005/06/signature-definitions");
       NormalRelTypes.Add("http://schemas.microsoft.com/xps/2005/06/discard-control");
       NormalRelTypes.Add("http://schemas.microsoft.com/xps/2005/06/documentstructure");
       NormalRelTypes.Add("http://schemas.microsoft.com/xps/2005/06/printticket");
       NormalRelTypes.Add("http://schemas.microsoft.com/xps/2005/06/required-resource");
       NormalRelTypes.Add("http://schemas.microsoft.com/xps/2005/06/restricted-font");
       NormalRelTypes.Add("http://schemas.microsoft.com/xps/2005/06/fixedrepresentation");
       NormalRelTypes.Add("http://schemas.microsoft.com/xps/2005/06/storyfragments");   

       // Result sent over the pipe: four zero bytes for a valid job, four 255 bytes when any check
       // or load step threw.
       byte[] endFile = new byte[4];
       endFile[0] = endFile[1] = endFile[2] = endFile[3] = 0;

       FileHandler fh = new FileHandler();
       // The return value is ignored; an invalid handle makes the FileStream constructor below
       // throw, which is reported as a failure.
       fh.Open(args[0]);

       try {
        FileStream fstream = new FileStream(fh.Handle, FileAccess.Read);
        Package diskpkg = Package.Open(fstream, FileMode.Open, FileAccess.Read);

        foreach(PackagePart pkgPart in diskpkg.GetParts())
        {
            String partUri = pkgPart.Uri.ToString();
            // Takes the text after the last dot as the extension; unknown extensions give null and
            // skip the content type check, and a URI with no dot uses the whole URI as the key.
            String expectedType = MimeType[partUri.Substring(partUri.LastIndexOf('.')+1)];
            /* check relationship types of non-relationship parts */
            if( "application/vnd.openxmlformats-package.relationships+xml" != pkgPart.ContentType)
            {
                PackageRelationshipCollection prc = pkgPart.GetRelationships();
                foreach(PackageRelationship pr in prc)
                {
                    if (!NormalRelTypes.Contains(pr.RelationshipType))
                    {
                        throw new Exception("Invalid RelationShipType.");
                    }
                }
            }
            if ((null != expectedType) && (pkgPart.ContentType != expectedType))
            {
                 throw new Exception("Invalid Content Type.");
            }
        }        

        Uri tmpuri = new Uri(Path.GetFullPath(args[0]));
/* check content type and rel type end*/

        XpsDocument my_doc = new XpsDocument(diskpkg, CompressionOption.NotCompressed, Path.GetFullPath(args[0]));
        XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xpsDoc);  
        // The package is registered under the input file's full path URI so that parts can be resolved by
        // that URI while the sequence is loaded and written.
        PackageStore.AddPackage(tmpuri, diskpkg);

        IXpsFixedDocumentSequenceReader reader = my_doc.FixedDocumentSequenceReader;
        foreach(IXpsFixedDocumentReader docReader in reader.FixedDocuments)
        {
            foreach (IXpsFixedPageReader pageReader in docReader.FixedPages)
            {
            }
        }
        FixedDocumentSequence dp_doc = my_doc.GetFixedDocumentSequence();
        // Writing the sequence into the temporary document makes its pages be read, so malformed
        // content throws here.
        writer.Write(dp_doc);
        endFile[0] = endFile[1] = endFile[2] = endFile[3] = 0;
        }
       catch(Exception e1) {
            // Exceptions from the checks, the package open and the write all end here with the
            // failure marker.
            endFile[0] = endFile[1] = endFile[2] = endFile[3] = 255;
       }

       // The input handle was opened with no sharing, so it must be closed before the deletion at
       // the end or DeleteFile would fail.
       fh.Close();
       xpsDoc.Close();
       File.Delete(tmpfile);
// Write validation result to pipe
        FileHandler fh1 = new FileHandler();
        // OPEN_EXISTING means the pipe must already exist on the listening side; if it does not,
        // no result is sent.
        if(fh1.Open(pipe_name)) {
            FileStream pstream = new FileStream(fh1.Handle, FileAccess.Write);
            pstream.Write(endFile, 0, 4);
            pstream.Flush();
            fh1.Close();
        }
// Delete input file
        fh1.Delete (args[0]);

      return 0;


   }

   public void   Run()
   {
   }

   

}
