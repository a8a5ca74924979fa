/*
 * Checks the Utils string helpers: parsing error text into an ErrCode, turning codes into messages
 * through their descriptions, and hashing text.
 */
using Xunit;

namespace SupportLib.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void ToErrCodeFoldsCasePunctuationAndExtraLines()
        {
            // ToErrCode ignores case, spaces and punctuation and reads only the first line. Blank
            // text maps to None, and unmatched text maps to UnknownError.
            Assert.Equal(ErrCode.NoSuchUser, "No Such User!".ToErrCode());
            Assert.Equal(ErrCode.CannotActivateThisHardware, " Cannot activate this hardware.\r\nsecond line".ToErrCode());
            Assert.Equal(ErrCode.DemoExpired, "/Demo expired!".ToErrCode());
            Assert.Equal(ErrCode.None, "  ".ToErrCode());
            Assert.Equal(ErrCode.UnknownError, "something else".ToErrCode());
        }

        [Fact]
        public void ToMessageAndEnumDescriptionUseTheDescriptionOrTheName()
        {
            Assert.Equal("Такой пользователь уже существует", Utils.ToMessage(ErrCode.UserAlreadyExists));
            Assert.Equal("Срок использования демо-версии истек", EnumSupport.GetEnumDescription(ErrCode.DemoExpired));
            // A member without a description falls back to its own name.
            Assert.Equal("En", EnumSupport.GetEnumDescription(LocalizationType.En));
        }

        [Fact]
        public void HashStringIsTheLowerCaseHexMd5()
        {
            // The expected value is the lowercase hex MD5 digest of abc.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utils.HashString("abc"));
            Assert.True(Utils.TestHashString());
        }
    }
}
