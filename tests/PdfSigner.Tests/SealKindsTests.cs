/*
 * Exercises MainForm's QR code, cross-page and multi-page seal commands on a newly built
 * three-page A4 PDF, calling the private menu handlers by reflection. Open writes the document,
 * starts the form on it, has SignTests.ChooseSeal pick the seal, and installs one timer that
 * answers every dialog those handlers show. In that timer, the certificate choice is accepted,
 * message boxes get Yes with their texts kept in Shown, the mode and range forms are confirmed
 * with start page 2, and the seal-list and authorization dialogs are cancelled. Annots reads the
 * current working copy back to show which annotations landed on which page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;
using static PdfSigner.Tests.StartTests;

namespace PdfSigner.Tests
{
    /// <summary>
    /// Issue 10: QR code, cross-page seal and multi-page seals on a three-page PDF (signed with seal S001 of
    /// zhangsan), through the MainForm methods the seal menus call. One timer, gone with its form, answers every dialog.
    /// </summary>
    [Collection("MainForm")]
    public class SealKindsTests
    {
        /// <summary>
        /// Every test file lives under the test binaries' folder.
        /// </summary>
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Static, and cleared by each Open; the collected texts serve as assertion messages when a
        /// step fails.
        /// </summary>
        private static readonly List<string> Shown = new List<string>();

        /// <summary>The file open with the seal chosen as the seal list leaves it (SignTests.ChooseSeal); message boxes get yes, a range 2-3.</summary>
        private static MainForm Open(string name, bool signed)
        {
            string pdf = Path.Combine(Bin, name);
            using (FileStream fs = new FileStream(pdf, FileMode.Create))
            {
                Document doc = new Document(PageSize.A4);
                PdfWriter.GetInstance(doc, fs);
                doc.Open();
                // NewPage before each paragraph still gives three pages, since iText ignores a
                // page change on an empty page.
                for (int i = 1; i <= 3; i++) { doc.NewPage(); doc.Add(new Paragraph("page " + i)); }
                doc.Close();
            }
            MainForm form = StartMainForm(pdf);
            SignTests.ChooseSeal(form);
            Shown.Clear();
            Timer answer = AnswerForms(f =>
            {
                // A form with this title is confirmed through its AcceptButton.
                if (f.Text == "证书选择")
                    f.AcceptButton.PerformClick();
                else if (MessageText(f) != null)
                {
                    Shown.Add(MessageText(f));
                    f.DialogResult = DialogResult.Yes;
                }
                else if (f is QFSealModeSelFrm || f is MultiPageConfigFrm)
                {
                    if (f is MultiPageConfigFrm)
                        Field<NumericUpDown>(f, "nudStartPage").Value = 2;
                    Field<Button>(f, "btnOK").PerformClick();
                }
                else if (f is SealListForm || f is AuthInfoInputDlg)
                    f.DialogResult = DialogResult.Cancel;
            });
            // The timer lives as long as the form, so tests only have to dispose the form.
            form.Disposed += (s, e) => answer.Dispose();
            if (signed)
            {
                // 0 from SignTests.Sign means the seal was placed; the first list entry then
                // becomes the current seal, which the QR and cross-page commands act on.
                Assert.Equal(0, SignTests.Sign(form));
                Set(form, "_CurSignInfo", Field<IList>(form, "_alSignList")[0]);
            }
            return form;
        }

        /// <summary>The user's click on the page once ClickToSign has asked for it.</summary>
        private static void ClickOnPage(MainForm form)
        {
            // The command must have put the form into signing mode; if not, the collected messages
            // explain why.
            Assert.True(Field<bool>(form, "_bSigning"), string.Join("|", Shown));
            // A left click centred across the page image, 100 pixels from its top.
            Call(form, "pbPdfPageImgBox_MouseClick", form, new MouseEventArgs(MouseButtons.Left, 1, Field<QAlbum.ScalablePictureBox>(form, "pbPdfPageImg").PictureBox.Width / 2, 100, 0));
        }

        /// <summary>Per page, the /T of each stamp or "sig" for a signature widget (all pages under [0]).</summary>
        private static List<string>[] Annots(MainForm form)
        {
            using (PdfReader r = new PdfReader((string)Call(form, "GetCurUseFileName")))
            {
                // Index 0 is kept for the whole document, so index i is PDF page i.
                List<string>[] pages = new List<string>[r.NumberOfPages + 1];
                for (int i = 1; i <= r.NumberOfPages; i++)
                {
                    PdfArray a = r.GetPageN(i).GetAsArray(PdfName.Annots);
                    // Any annotation that is not a stamp, such as a signature widget, counts as
                    // "sig"; a page without an Annots array gives an empty list.
                    pages[i] = (a == null ? new List<PdfObject>() : a.ArrayList).Select(o => (PdfDictionary)PdfReader.GetPdfObject(o))
                        .Select(d => PdfName.Stamp.Equals(d.GetAsName(PdfName.Subtype)) ? d.GetAsString(PdfName.T).ToString() : "sig").ToList();
                }
                // Pages 1 to n joined in page order.
                pages[0] = pages.Skip(1).SelectMany(p => p).ToList();
                return pages;
            }
        }

        [Fact]
        public void QRCodeIsAddedForTheSealFoundBySignIdAndRemoved()
        {
            using (MainForm form = Open("seal-kinds-qr.pdf", true))
            {
                SignInfo seal = (SignInfo)Field<IList>(form, "_alSignList")[0];
                // The QR command only takes effect after a click on the page.
                Call(form, "tsmicmAddQRCode_Click", form, EventArgs.Empty);
                ClickOnPage(form);
                SignInfo qr = (SignInfo)Call(form, "SearchQRSignInfoBySignId", seal.SignId);
                // The QR code gets its own sign id and is looked up by the seal's id.
                Assert.NotEqual(seal.SignId, qr.SignId);
                // The seal and its QR code make two signature widgets.
                Assert.Equal(2, Annots(form)[0].Count(a => a == "sig"));

                // The same command, run again now that a QR code exists, takes it away.
                Call(form, "tsmicmAddQRCode_Click", form, EventArgs.Empty);
                Assert.Single(Annots(form)[0], "sig");
                // The list is read again from the file: the SM2 seal keeps its sign id, and has no QR code.
                Assert.Equal(seal.SignId, Field<IList>(form, "_alSignList").Cast<SignInfo>().Single().SignId);
                Assert.Null(Call(form, "SearchQRSignInfoBySignId", seal.SignId));
            }
        }

        [Fact]
        public void CrossPageSealPutsOnePieceOnEachPageAndAFourthIsRefused()
        {
            using (MainForm form = Open("seal-kinds-qf.pdf", true))
            {
                IList list = Field<IList>(form, "_alSignList");
                // Each cross-page piece is a stamp named QFSEAL followed by the seal's sign id.
                string piece = "QFSEAL" + ((SignInfo)list[0]).SignId;
                Call(form, "cttmsAddQFSeal_Click", form, EventArgs.Empty);
                List<string>[] pages = Annots(form);
                // Page 1 holds two signature widgets and no stamp; pages 2 and 3 hold one piece
                // each.
                Assert.True(new[] { "sig", "sig" }.SequenceEqual(pages[1]), string.Join("|", Shown));
                Assert.Equal(new[] { piece }, pages[2]);
                Assert.Equal(new[] { piece }, pages[3]);

                // With three cross-page seals in the document, one for another seal is refused and nothing is written.
                SignInfo[] more = { ((SignInfo)list[1]).CopyNew(), ((SignInfo)list[1]).CopyNew(), ((SignInfo)list[0]).CopyNew() };
                more[1].SealId = "S002";
                more[2].SealId = "S003";
                foreach (SignInfo si in more)
                    list.Add(si);
                Set(form, "_CurSignInfo", more[2]);
                // The working-copy number before the command; if it is unchanged, no new copy was
                // written.
                int step = Field<int>(form, "_iCurUseFileNo");
                Call(form, "cttmsAddQFSeal_Click", form, EventArgs.Empty);
                Assert.Contains("目前仅支持最多添加3个骑缝章", Shown);
                Assert.Equal(step, Field<int>(form, "_iCurUseFileNo"));
            }
        }

        [Fact]
        public void MultiPageRangeTwoToThreeSignsExactlyThosePages()
        {
            using (MainForm form = Open("seal-kinds-mp.pdf", false))
            {
                // The range from MultiPageConfigFrm; the seal list is the sign job's: it is cancelled and its choice kept.
                Call(form, "tsmiMultiPageSign_Click", form, EventArgs.Empty);
                // Places the S001 seal image at the path the form takes its seal image from.
                File.Copy(Path.Combine(SignTests.Data, "seals", "S001.png"), Field<string>(form, "ImagePath"), true);
                // Signing mode is set directly, so ClickOnPage's check passes.
                Set(form, "_bSigning", true);
                ClickOnPage(form);
                // The click prepares one entry for each page in the range.
                Assert.Equal(new[] { 2, 3 }, Field<List<SignInfo>>(form, "_ltMPPreList").Select(s => s.SignPageNo));

                // Saving writes the prepared entries and empties the list.
                Call(form, "tsmiMPSave_Click", form, EventArgs.Empty);
                Assert.Empty(Field<List<SignInfo>>(form, "_ltMPPreList"));
                List<string>[] pages = Annots(form);
                // Page 1 stays untouched. There is one signature in all, on page 2, and pages 2
                // and 3 each carry one stamp named MPS001@ followed by more text.
                Assert.True(pages[1].Count == 0, string.Join("|", Shown));
                Assert.Single(pages[0], "sig");
                Assert.Contains("sig", pages[2]);
                Assert.Single(pages[2], a => a.StartsWith("MPS001@"));
                Assert.StartsWith("MPS001@", Assert.Single(pages[3]));
            }
        }

        [Fact]
        public void CrossPageSealCutsAPaletteSealImage()
        {
            string gif = Path.Combine(Bin, "seal-kinds-palette.gif");
            // A new bitmap saved as GIF is stored as a palette image, which the cutting code must
            // handle.
            using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(90, 60))
                b.Save(gif, System.Drawing.Imaging.ImageFormat.Gif);
            // Cuts the image into 3 pieces across and 1 down; 0 is success, and the second piece
            // must exist as qfpiece2.gif.
            Assert.Equal(0, MainForm.ImageCropping(gif, Path.Combine(Bin, "seal-kinds-pieces"), "qfpiece", 3, 1));
            Assert.True(File.Exists(Path.Combine(Bin, "seal-kinds-pieces", "qfpiece2.gif")));
        }

        [Fact]
        public void BlankSignatureCrossPageSealStopsAndFreesItsFileWhenTheCertificateChoiceIsCancelled()
        {
            string pdf = SignTests.MakePdf("seal-kinds-blank.pdf");
            // Every certificate choice inside this block is declined.
            using (SignTests.DeclineCertificates())
            {
                MainForm form = StartMainForm();
                SignTests.ChooseSeal(form);
                try
                {
                    // A non-zero result means the blank-signature step stopped without signing.
                    Assert.NotEqual(0, (int)Call(form, "PDFAddQFSealByBlankSignature", pdf, pdf + ".out", Path.Combine(SignTests.Data, "seals", "S001.png"), "S001"));
                    // Opening with FileShare.None fails if the form still holds the output file
                    // open.
                    new FileStream(pdf + ".out", FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                }
                finally
                {
                    // Closed inside the declining block, so any certificate prompt shown while it
                    // closes is declined too.
                    form.Close();
                }
            }
        }

        [Fact]
        public void StampNameOfABatchIsFoundOnItsFirstPage()
        {
            using (MainForm form = Open("seal-kinds-first.pdf", false))
            {
                string pdf = Path.Combine(Bin, "seal-kinds-first.pdf"), seal = Path.Combine(SignTests.Data, "seals", "S001.png");
                // The same stamp name goes onto page 2 and then page 3, each call writing a new
                // file from the one before.
                Call(form, "PDFAddImageAnnotation", pdf, pdf + ".2", seal, "MPS001@1", 2, 100f, 100f, 50f, 50f);
                Call(form, "PDFAddImageAnnotation", pdf + ".2", pdf + ".3", seal, "MPS001@1", 3, 100f, 100f, 50f, 50f);
                // The lowest page that carries the name is expected: 2.
                Assert.Equal(2, Call(form, "PDFFindFirstStampName", "MPS001@1", pdf + ".3"));
            }
        }

        [Fact]
        public void RefusedMultiPageSaveKeepsTheSealImageForTheNextTry()
        {
            using (MainForm form = Open("seal-kinds-mp-refused.pdf", false))
            {
                Call(form, "tsmiMultiPageSign_Click", form, EventArgs.Empty);
                string seal = Path.Combine(SignTests.Data, "seals", "S001.png"), image = Field<string>(form, "ImagePath");
                File.Copy(seal, image, true);
                Set(form, "_bSigning", true);
                ClickOnPage(form);
                // the seal server refuses the pre-sign of a seal that is not the signer's
                foreach (SignInfo si in Field<List<SignInfo>>(form, "_ltMPPreList"))
                    si.SealId = "S004";

                Call(form, "tsmiMPSave_Click", form, EventArgs.Empty);
                // The refused save keeps both prepared entries and leaves the seal image file
                // unchanged, so it can be tried again.
                Assert.Equal(2, Field<List<SignInfo>>(form, "_ltMPPreList").Count);
                Assert.Equal(File.ReadAllBytes(seal), File.ReadAllBytes(image));
            }
        }
    }
}
