/*
 * Tests messaging of the current user. Personal distribution lists are created, saved, checked for
 * duplicate names and removed. Conversations are read, replied to and started with both user and
 * list recipients. Each test first seeds a TABID id range for the table it writes to and any other
 * users it needs. After that it works only through the presenters on _fixture.Context.CurrentUser,
 * checking their events and the collections they return when read again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Messages;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J44MessageTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J44MessageTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task APersonalDistributionListIsSavedWithItsMembers()
        {
            // The TABID row gives DISTL_ID the range 44100 to 44999, from which the saved list
            // takes its id.
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 44001), ("TB_NAME", "DISTL_ID"), ("TB_MINID", 44100), ("TB_ACTUALID", 44100), ("TB_MAXID", 44999));
            _fixture.Insert("User_tab", ("USR_ID", 44001), ("Active", 1), ("USR_FirstName", "Petra"), ("USR_LastName", "J44Kolar"));
            var list = await _fixture.Context.CurrentUser.PersonalDistributionListPresenter.CreateNewPersonalDistributionList();
            list.Name = "J44 Team";
            // The member must be taken from the available members, which include the active user
            // 44001 inserted just above.
            var colleague = (await list.MemberPresenter.GetAvaliableMembersAsync()).Single(x => x.UserInternalId == 44001);
            await list.MemberPresenter.AddMemberAsync(colleague);
            await list.SaveAsync();

            var saved = (await _fixture.Context.CurrentUser.PersonalDistributionListPresenter.GetPersonalDistributionCollectionAsync("J44 Team")).Single();
            Assert.Equal("J44 Team", saved.Name);
            Assert.Equal(new[] { 44001 }, (await saved.MemberPresenter.GetMembersAsync()).Select(x => x.UserInternalId));

            // A second list with the same name fails validation with NameIsAlreadyUsed, and
            // SaveAsync throws rather than storing a duplicate.
            var twin = await _fixture.Context.CurrentUser.PersonalDistributionListPresenter.CreateNewPersonalDistributionList();
            twin.Name = "J44 Team";
            Assert.Contains((await twin.ValidateAsync()).FailedValidations, x => x.Identification == PersonalDistributionListValidationFailure.NameIsAlreadyUsed);
            await Assert.ThrowsAsync<InvalidOperationException>(() => twin.SaveAsync());
        }

        [Fact]
        public async Task ANewPersonalDistributionListIsRemovedRightAfterItIsSaved()
        {
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 44004), ("TB_NAME", "DISTL_ID"), ("TB_MINID", 44400), ("TB_ACTUALID", 44400), ("TB_MAXID", 44499));
            var presenter = _fixture.Context.CurrentUser.PersonalDistributionListPresenter;
            var list = await presenter.CreateNewPersonalDistributionList();
            list.Name = "J44 Short-lived";
            await list.SaveAsync();
            PersonalDistributionList removed = null;
            // The handler is attached after saving, so it sees only the removal; the event must
            // hand over the very list instance that was removed.
            presenter.PersonalDistributionListRemoved += (sender, e) => removed = e.Item;

            await list.RemoveAsync();

            Assert.Same(list, removed);
            Assert.Empty(await _fixture.Context.CurrentUser.PersonalDistributionListPresenter.GetPersonalDistributionCollectionAsync("J44 Short-lived"));
        }

        [Fact]
        public async Task AConversationIsListedReadAndRepliedInAndANewOneIsStarted()
        {
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 44002), ("TB_NAME", "MSG_ID"), ("TB_MINID", 44200), ("TB_ACTUALID", 44200), ("TB_MAXID", 44299));
            _fixture.Insert("User_tab", ("USR_ID", 44002), ("Active", 1), ("USR_FirstName", "Karel"), ("USR_LastName", "J44Mraz"));
            // A message from user 44002, an hour old and unread by the current user, forms the
            // conversation the test looks up by subject.
            _fixture.Insert("Message", ("MSG_ID", 44010), ("MSG_Subject", "J44 Plan"), ("MSG_Body", "See you"), ("MSG_Creator", 44002), ("MSG_HighPriority", 0), ("MSG_Created", DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss")));
            _fixture.Insert("MessageRecipient", ("MSG_ID", 44010), ("USR_ID", ApplicationLayerFixture.UserId), ("MR_Read", 0));
            var presenter = _fixture.Context.CurrentUser.MessageConversation;

            var conversation = (await presenter.GetMessageConversationsAsync()).Single(x => x.Subject == "J44 Plan");
            Assert.Equal(1, conversation.UnreadedMessagesCount);
            // The conversation holds one ReceivedMessage; marking it read turns the unread count
            // from 1 to 0 when the conversations are loaded again.
            await ((ReceivedMessage)conversation.Messages.Single()).MarkAsReadAsync();
            var reply = await conversation.CreateNewMessageAsync();
            reply.Body = "Agreed";
            MessageBase sent = null;
            conversation.NewMessageSent += (sender, e) => sent = e.NewMessage;
            await reply.SendAsync();
            Assert.Equal("Agreed", sent.BodyAsPlainText);

            conversation = (await presenter.GetMessageConversationsAsync()).Single(x => x.Subject == "J44 Plan");
            Assert.Equal(0, conversation.UnreadedMessagesCount);
            // The reloaded conversation lists the received body first and the reply second.
            Assert.Equal(new[] { "See you", "Agreed" }, conversation.Messages.Select(x => x.BodyAsPlainText));

            var draft = await presenter.CreateNewConversationAsync();
            // A new conversation first fails on its empty subject; once subject and body are set
            // it fails on having no recipient, and sending then throws without raising
            // NewConversationCreated.
            Assert.Equal(MessageValidationResult.EmptySubject, await draft.ValidateAsync());
            draft.Subject = "J44 Visit";
            draft.Body = "Tomorrow?";
            MessageConversation created = null;
            presenter.NewConversationCreated += (sender, e) => created = e.Conversation;
            Assert.Equal(MessageValidationResult.EmptyRecipient, await draft.ValidateAsync());
            await Assert.ThrowsAsync<InvalidOperationException>(() => draft.SendAsync());
            Assert.Null(created);
            // A second user and a non-private list with members 44002 and 44003 are seeded for the
            // recipients below.
            _fixture.Insert("User_tab", ("USR_ID", 44003), ("Active", 1), ("USR_FirstName", "Eva"), ("USR_LastName", "J44Bily"));
            _fixture.Insert("DistributionList", ("DISTL_ID", 44300), ("DISTL_Name", "J44 Field"), ("DISTL_Private", 0));
            _fixture.Insert("DistributionListMember", ("DISTL_ID", 44300), ("USR_ID", 44002));
            _fixture.Insert("DistributionListMember", ("DISTL_ID", 44300), ("USR_ID", 44003));
            var list = (await _fixture.Context.CurrentUser.GetGlobalDistributionLists("J44 Field")).Single();
            var karel = (await conversation.GetParticipantsAsync()).Single(x => x.UserInternalId == 44002);
            // Four additions, each recipient twice, leave one user and one list recipient, because
            // a recipient already present is not added again.
            draft.AddRecipient(karel);
            draft.AddRecipient(list);
            draft.AddRecipient(karel);
            draft.AddRecipient((await _fixture.Context.CurrentUser.GetGlobalDistributionLists("J44 Field")).Single());
            Assert.Equal(new[] { MessageRecipientType.User, MessageRecipientType.DistributionList }, draft.Recipients.Select(x => x.Type));
            await draft.SendAsync();
            Assert.Equal("J44 Visit", created.Subject);
            // Participants are the sender plus the list's members, with 44002 counted once
            // although it is both a direct recipient and a member: three ids, sorted.
            Assert.Equal(new[] { ApplicationLayerFixture.UserId, 44002, 44003 }, (await created.GetParticipantsAsync()).Select(x => x.UserInternalId).OrderBy(x => x));
            var listDraft = await list.GetMessageDraftAsync();
            // A draft from the list starts with its members as user recipients; removing 44002
            // leaves 44003 as the only recipient of the sent message.
            listDraft.RemoveRecipient(listDraft.Recipients.OfType<UserMessageRecipient>().Single(x => x.IsEquivalent(karel)));
            listDraft.Subject = "J44 Field news";
            Assert.Equal(new[] { 44003 }, (await (await listDraft.SendAsync()).GetRecipientCollectionAsync()).Select(x => x.UserInternalId));
            // The list message has a different subject, so the J44 Visit conversation still ends
            // with the body sent by the first draft.
            Assert.Equal("Tomorrow?", (await presenter.GetMessageConversationsAsync()).Single(x => x.Subject == "J44 Visit").LastMessage.BodyAsPlainText);
        }
    }
}
