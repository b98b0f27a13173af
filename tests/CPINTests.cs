/*
 * Tests CPIN, which holds at most four digits: each AddDigit at or past four reports the held PIN,
 * ToString shows one asterisk per digit, and Delete removes the last digit.
 */
namespace tests
{
    using System;
    using System.Collections.Generic;
    using hs_client_quad_email;
    using Xunit;

    public class CPINTests
    {
        [Fact]
        public void keeps_four_digits_reports_each_full_entry_and_masks_them()
        {
            List<String> reported = new List<String>();
            CPIN pin = new CPIN(_pin => reported.Add(_pin));

            foreach (String digit in new[] { "1", "2", "3" })
                pin.AddDigit(digit);
            Assert.Empty(reported);
            Assert.False(pin.IsComplete());

            // The fifth digit is dropped, yet the callback fires again with "1234", so a full
            // entry is reported twice.
            pin.AddDigit("4");
            pin.AddDigit("5");
            Assert.Equal("1234", pin.pin);
            Assert.Equal(new[] { "1234", "1234" }, reported);
            Assert.Equal("****", pin.ToString());

            pin.Delete();
            Assert.Equal("123", pin.pin);
            Assert.Equal("***", pin.ToString());

            // Delete on an empty PIN leaves it empty.
            pin.Clear();
            pin.Delete();
            Assert.Equal("", pin.pin);
        }
    }
}
