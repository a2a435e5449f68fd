/*
 * Walks through the exercises on the test phone, where each audio clip ends after ClipLength of
 * phone time. The Notice session starts when its info screen is turned to 270 degrees; an answer
 * only counts once the current clip has finished, and it picks the next clip. Turning back to 0,
 * clip 7 ending, or No on clip 9 ends the session.
 */
using System;
using System.Linq;
using MentalAid.Activities;
using Xunit;

namespace MentalAid.Tests
{
    public class ExerciseTests : AppTestBase
    {
        /// <summary>
        /// FinishClip advances the phone clock by this much, enough for a clip to end.
        /// </summary>
        static readonly TimeSpan ClipLength = TimeSpan.FromSeconds(1);

        /// <summary>Front page, second card, then the phone turned to landscape.</summary>
        void StartMaerkSession()
        {
            Launch();
            Phone.Swipe(true);
            Phone.Tap("Notice");
            Phone.Turn(270);
        }

        void Play() => Phone.TapId(Resource.Id.Play);
        void Yes() => Phone.Tap("Yes");
        void No() => Phone.Tap("No");
        void FinishClip() => Phone.AdvanceTime(ClipLength);

        [Fact]
        public void CardsOpenTheirExercises()
        {
            Launch();
            Phone.Tap("Let go");
            Assert.Equal(typeof(ExerciseSlipActivity), Top);
            Assert.Equal("# < Let go\nLet go\nFind a quiet place.\nIn the exercise you practise letting go of a thought.", Screen);

            // This leads back to the front page, where the second card is reached by swiping.
            Phone.TapNavigation();
            Phone.Swipe(true);
            Phone.Tap("Notice");
            Assert.Equal(typeof(ExerciseMaerkInfoActivity), Top);
            Assert.Equal("# < Notice\nTurn the phone to start\nFind a quiet place.\n"
                + "In the exercise you listen and answer yes or no." + Environment.NewLine + Environment.NewLine
                + "Use headphones. The exercise takes about a quarter of an hour.", Screen);
        }

        [Fact]
        public void TurningThePhoneOnTheInfoScreenStartsTheSession()
        {
            Launch();
            Phone.Swipe(true);
            Phone.Tap("Notice");
            // Turning to 0 or 180 leaves the info screen open; only 270 starts the session.
            Phone.Turn(0);
            Phone.Turn(180);
            Assert.Equal(typeof(ExerciseMaerkInfoActivity), Top);

            Phone.Turn(270);

            Assert.Equal(typeof(ExerciseMaerkActivity), Top);
            Assert.Equal("Listen and answer\nAbout 15 minutes\nNo\n<btn_play>\nYes\nTurn the phone back to stop", Screen);
            // The session opens without playing anything until Play is tapped.
            Assert.Null(Phone.NowPlaying);
        }

        [Fact]
        public void AnswersWaitForTheClipAndThenFollowTheJourney()
        {
            StartMaerkSession();
            Yes();
            // An answer before any clip has played starts nothing.
            Assert.Null(Phone.NowPlaying);

            Play();
            Assert.Equal("Audio/en/maerk/1.mp3", Phone.NowPlaying);
            Assert.Contains("<btn_pause>", Screen);
            Yes();
            // Yes while clip 1 is still playing is ignored.
            Assert.Equal("Audio/en/maerk/1.mp3", Phone.NowPlaying);

            FinishClip();
            Assert.Null(Phone.NowPlaying);
            Yes();
            Assert.Equal("Audio/en/maerk/2.mp3", Phone.NowPlaying);
            No();
            Assert.Equal("Audio/en/maerk/2.mp3", Phone.NowPlaying);

            FinishClip();
            No();
            // Trace: clip 1, Yes gives 2, No during 2 is ignored, then No after 2 ends gives 5.
            Assert.Equal("Audio/en/maerk/5.mp3", Phone.NowPlaying);
        }

        [Fact]
        public void PauseHoldsTheClipUntilPlayIsTappedAgain()
        {
            StartMaerkSession();
            Play();
            Phone.AdvanceTime(TimeSpan.FromMilliseconds(200));
            Play();
            // The second tap pauses, and the play image comes back.
            Assert.Contains("<btn_play>", Screen);

            FinishClip();
            // Paused through a full ClipLength, clip 1 has not ended, so this Yes is not taken.
            Yes();
            Play();
            Phone.AdvanceTime(TimeSpan.FromMilliseconds(200));
            // After resuming, clip 1 is still the one playing 200 ms later.
            Assert.Equal("Audio/en/maerk/1.mp3", Phone.NowPlaying);
            Phone.AdvanceTime(TimeSpan.FromMilliseconds(400));
            Yes();

            Assert.Equal("Audio/en/maerk/2.mp3", Phone.NowPlaying);
        }

        [Fact]
        public void TurningBackToPortraitReturnsToTheFrontPage()
        {
            StartMaerkSession();
            Play();

            Phone.Turn(0);

            Assert.Equal(new[] { typeof(MainActivity) }, Phone.Activities.Select(a => a.GetType()));
            // Turning back to portrait mid-clip leaves only the front page and stops the audio.
            Assert.Null(Phone.NowPlaying);
        }

        [Fact]
        public void AFinalClipReturnsToTheFrontPageWhenItEnds()
        {
            StartMaerkSession();
            Play();
            FinishClip();
            No();
            FinishClip();
            No();
            Assert.Equal("Audio/en/maerk/7.mp3", Phone.NowPlaying);
            Assert.Equal(typeof(ExerciseMaerkActivity), Top);

            // Clip 7 ends the session by itself when it finishes, with no answer needed.
            FinishClip();

            Assert.Equal(new[] { typeof(MainActivity) }, Phone.Activities.Select(a => a.GetType()));
        }

        [Fact]
        public void FiveYesAtClipFiveLeadToNineWhereNoEndsTheSessionOnTheInfoScreen()
        {
            StartMaerkSession();
            Play();
            FinishClip();
            Yes();
            FinishClip();
            No();
            // After clip 5, Yes leads to 5a and three more Yes on 5a stay there; the fifth Yes
            // counted from clip 5 leads to 9.
            for (var i = 0; i < 4; i++)
            {
                FinishClip();
                Yes();
                Assert.Equal("Audio/en/maerk/5a.mp3", Phone.NowPlaying);
            }
            FinishClip();
            Yes();
            Assert.Equal("Audio/en/maerk/9.mp3", Phone.NowPlaying);

            FinishClip();
            // No on clip 9 ends on the info screen rather than the front page.
            No();

            Assert.Equal(typeof(ExerciseMaerkInfoActivity), Top);
        }
    }
}
