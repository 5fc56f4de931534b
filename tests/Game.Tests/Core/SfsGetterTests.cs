using Sfs2X.Entities.Data;
using TaldaRio.Extensions;
using Xunit;

namespace Game.Tests.Core
{
	public class SfsGetterTests
	{
		// What the server sends in one width is read in another (coins as int read as long, a byte count as int,
		// a flag as 0/1); a missing key, a missing index or a value of another kind gives the default.
		[Fact]
		public void GettersWidenNumbersAndFallBackToTheDefault()
		{
			// The server may send a number in a narrower width than the one it is read in, and the
			// getters must widen it.
			var data = SFSObject.NewInstance();
			data.PutInt("coins", 1500);
			data.PutByte("cards", 4);
			data.PutInt("vip", 1);
			data.PutDouble("ratio", 0.5);
			data.PutUtfString("nick", "Ana");
			var ids = SFSArray.NewInstance();
			ids.AddInt(7);
			// 8000000000 is past int's range, so the long getter must also read an element stored
			// as a long, not only widen ints.
			ids.AddLong(8000000000L);
			data.PutSFSArray("ids", ids);

			Assert.Equal(1500L, data.GetLong("coins", -1L));
			Assert.Equal(4, data.GetInt("cards", -1));
			Assert.True(data.GetBool("vip", false));
			Assert.Equal(0.5f, data.GetFloat("ratio", -1f));
			Assert.Equal(-1, data.GetInt("missing", -1));
			Assert.Null(data.GetInt("missing", (int?)null));
			// A string read as an int gives the default, and so does an int read as a string: the
			// getters never convert between numbers and text.
			Assert.Equal(-1, data.GetInt("nick", -1));
			Assert.Equal("?", data.GetString("missing", "?"));
			Assert.Equal("?", data.GetString("coins", "?"));

			var array = data.GetArray("ids");
			Assert.Equal(7L, array.GetLong(0, -1L));
			Assert.Equal(8000000000L, array.GetLong(1, -1L));
			// Index 2 is past the array's end, which gives the default rather than an exception.
			Assert.Equal(-1L, array.GetLong(2, -1L));
			Assert.Equal("?", array.GetString(0, "?"));
		}
	}
}
