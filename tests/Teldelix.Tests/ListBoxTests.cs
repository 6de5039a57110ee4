using System.Collections.Generic;
using Data.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;
using UserInterface.Dialogs;
using UserInterface.Generic;
using Xunit;

namespace Teldelix.Tests
{
    // A list box selects nothing by itself: the alias dialog waits, frame after frame, until the user clicks
    // a row, then gets that row's alias (and no other) and closes.
    [Collection(nameof(CurrentUser))]
    public class ListBoxTests
    {
        [Fact]
        public void TheAliasDialogGetsTheRowTheUserClicks()
        {
            var aliases = new[]
            {
                new UserAlias { id = 1, name = "Day shift" },
                new UserAlias { id = 2, name = "Night shift" },
                new UserAlias { id = 3, name = "Weekend" },
            };
            var picked = new List<UserAlias>();
            UserAliasDialog dialog = UserAliasDialog.Create(aliases, alias => picked.Add(alias));
            // Three frames pass with no click, and nothing may be picked yet; a list box that
            // chose its first row by itself would fail here.
            Player.RunFrames(3);
            Assert.Empty(picked);

            ListBoxItem[] rows = dialog.GetComponentInChildren<ListBox>().GetItems();
            Assert.Equal(new[] { "Day shift", "Night shift", "Weekend" }, System.Array.ConvertAll(rows, row => row._textLabel.text));
            // A left click on the second row's Toggle; the one frame after it must be enough to
            // deliver the alias and close the dialog.
            rows[1].GetComponent<Toggle>().OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
            Player.RunFrame();

            Assert.Equal(new[] { aliases[1] }, picked);
            // Unity's == treats a destroyed object as null, so this holds once the dialog is gone.
            Assert.True(dialog == null);
        }
    }
}
