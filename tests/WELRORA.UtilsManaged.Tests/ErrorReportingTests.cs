/*
 * Checks how errors reach the application's listeners. Capture subscribes to
 * Utils.ApplicationExceptionOccurred for the length of one action and returns what was raised, so
 * each test can tell reported errors from ones that are only logged. Other tests cover how the
 * category attribute on an error enum feeds the exception's category and description, the progress
 * event, and round trips through UtilsPasswordEncryption. The class is in the "Utils events"
 * collection, so xUnit does not run it in parallel with other classes of that collection that use
 * the same static events.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Xunit;

namespace WELRORA.UtilsManaged.Tests
{
    /// <summary>
    /// The attribute on the enum gives exceptions built from these values ErrorCategory.Stacklight;
    /// LampBroken has the value 1, which the description test looks for.
    /// </summary>
    [ErrorCategory(ErrorCategory.Stacklight)]
    enum SampleErrors
    {
        Unspecified,
        LampBroken,
    }

    [Collection("Utils events")]
    public class ErrorReportingTests
    {
        static List<ApplicationException> Capture(Action action)
        {
            var raised = new List<ApplicationException>();
            EventHandler<ApplicationExceptionEventArgs> handler = (s, e) => raised.Add(e.ex);
            Utils.ApplicationExceptionOccurred += handler;
            try
            {
                action();
            }
            finally
            {
                // Removing the handler in finally keeps a throwing action from leaving it on the
                // static event, where it would collect errors raised by later tests.
                Utils.ApplicationExceptionOccurred -= handler;
            }
            return raised;
        }

        [Fact]
        public void HandleExceptionRaisesTheErrorForTheUserAndWrapsOtherExceptions()
        {
            var inner = new InvalidOperationException("port closed");

            var raised = Capture(() => inner.HandleException());

            var reported = Assert.IsType<WELRORAApplicationException>(Assert.Single(raised));
            Assert.Same(inner, reported.InnerException);
            Assert.Equal("port closed", reported.Message);
        }

        [Fact]
        public void ErrorsThatAreNotToBeShownAreOnlyLogged()
        {
            var silent = new WELRORAApplicationException("quiet") { ShowInMessageBox = false };

            var raised = Capture(() =>
            {
                // Each of the three calls is expected to stay off the event: an explicit false
                // flag, an exception marked ShowInMessageBox = false, and the expected-exception
                // path.
                Utils.HandleException(new ApplicationException("logged only"), false);
                silent.HandleException();
                new ApplicationException("expected").HandleExpectedException();
            });

            Assert.Empty(raised);
        }

        [Fact]
        public void TheCategoryOfAnErrorComesFromItsEnumAndShowsInTheDescription()
        {
            var ex = new WELRORAApplicationException("lamp", SampleErrors.LampBroken);

            Assert.Equal(ErrorCategory.Stacklight, ex.ErrorCategory);
            Assert.Equal((int)SampleErrors.LampBroken, ex.ErrorNumber);
            // The description holds the category name and then the number: Stacklight and
            // LampBroken's value 1.
            Assert.Contains("Stacklight 1", ex.DescribeException());
        }

        [Fact]
        public void ReportProgressHandsTheTextToTheListeners()
        {
            string text = null;
            System.ComponentModel.ProgressChangedEventHandler handler = (s, e) => text = e.UserState as string;
            Utils.ProgressChanged += handler;
            Utils.ReportProgress(50, "half way");
            Utils.ProgressChanged -= handler;

            Assert.Equal("half way", text);
        }

        [Fact]
        public void APasswordSurvivesEncryptionAndAWrongOneDoesNotMatch()
        {
            var encrypted = UtilsPasswordEncryption.EncryptString(UtilsPasswordEncryption.ToSecureString("s3cret"));

            Assert.NotEqual("s3cret", encrypted);
            SecureString decrypted = UtilsPasswordEncryption.DecryptString(encrypted);
            Assert.Equal("s3cret", UtilsPasswordEncryption.ToInsecureString(decrypted));
            Assert.True(UtilsPasswordEncryption.CompareSecureStrings(decrypted, UtilsPasswordEncryption.ToSecureString("s3cret")));
            // This differs from the stored password in its last character only, so the comparison
            // must cover the whole content.
            Assert.False(UtilsPasswordEncryption.CompareSecureStrings(decrypted, UtilsPasswordEncryption.ToSecureString("s3cre7")));
        }

        [Fact]
        public void DataThatCannotBeDecryptedGivesAnEmptyPassword()
        {
            // Three bytes are valid Base64 but not valid encrypted data; the expected result is an
            // empty SecureString rather than an exception.
            Assert.Equal(0, UtilsPasswordEncryption.DecryptString(Convert.ToBase64String(new byte[] { 1, 2, 3 })).Length);
        }
    }
}
