/*
 * Runs a search processor through LoadRequest, then PrepareAnswerData, then, in the rendering
 * overloads, Answer.Render into a pump writer, and returns the processor's Answer. Each entry
 * point links the caller's token into a new source and hands it to processors that support
 * cancellation. The first overload runs the steps synchronously inside WapiSes.DoActionInWC. The
 * others open a work context for a user ISN first and drop it in finally. GetAnswer also chooses
 * the processor by name and does not render.
 */
using Briraria.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;
using Briraria.Delo.Common;
using Briraria.Delo96.Api.Entities;
using Briraria.Delo.Abstractions.Http;
using System.Threading;

namespace Briraria.Delo.Srch
{
    /// <summary>
    /// Предоставляет обработанный результат для случая пейджинга
    /// </summary>
    public class SrchRenderService : ISrchRenderService
    {
        private readonly IServiceProvider _serviceProvider;

        private readonly SrchFactory _srchFactory;

        /// <summary>
        /// Both dependencies come from the container; the provider is used per call to resolve
        /// WapiSes.
        /// </summary>
        public SrchRenderService(SrchFactory srchFactory, IServiceProvider serviceProvider)
        {
            _srchFactory = srchFactory;
            _serviceProvider = serviceProvider;
        }

        public async Task<IResult> RenderToPumpWr(ISrchProcessor srchProcessor, string method, SrchReqParams srp, IPumpWriter pumpWr, CancellationToken cancellationToken)
        {
            WapiSes wapiScope = _serviceProvider.GetRequiredService<WapiSes>();

            // The linked source is disposed when the method returns, after DoActionInWC has
            // completed. Its token cancels whenever the caller's token does.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var token = cts.Token;
            if (srchProcessor is Srch.ISupportCancellationToken supportCancellationToken)
            {
                supportCancellationToken.CancellationToken = token;
            }

            return await wapiScope.DoActionInWC(() =>
            {
                // Each check stops the work before the next step starts. The steps block with Wait
                // inside the delegate, so their exceptions arrive wrapped in AggregateException.
                token.ThrowIfCancellationRequested();

                srchProcessor.LoadRequest(srp, (key) => srp.Param(key)).Wait();

                token.ThrowIfCancellationRequested();

                srchProcessor.PrepareAnswerData(method).Wait();

                token.ThrowIfCancellationRequested();

                //Some srchProcessors make a render inside PrepareAnswerData
                srchProcessor.Answer.Render(pumpWr).Wait();

                token.ThrowIfCancellationRequested();

                return srchProcessor.Answer;
            });
        }

        public async Task<IResult> RenderToPumpWr(ISrchProcessor srchProcessor, string method, SrchReqParams srp, long userIsn, IPumpWriter pumpWr, CancellationToken cancellationToken)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var token = cts.Token;

            if (srchProcessor is Srch.ISupportCancellationToken supportCancellationToken)
            {
                supportCancellationToken.CancellationToken = token;
            }

            try
            {
                // If the current context already belongs to userIsn, it is reused. The finally
                // block drops the current context in every case, including a reused one.
                OpenNewConnection(userIsn, token);

                await srchProcessor.LoadRequest(srp, (key) => srp.Param(key));
                await srchProcessor.PrepareAnswerData(method);
                await srchProcessor.Answer.Render(pumpWr);

                return srchProcessor.Answer;
            }
            finally
            {
                CloseCurrentConnection();
            }
        }

        public async Task<IResult> GetAnswer(string processor, string method, SrchReqParams srp, long userIsn, CancellationToken cancellationToken)
        {
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var token = linkedCts.Token;

            try
            {
                OpenNewConnection(userIsn, token);

                // The processor is chosen only after the context is open, and it receives the
                // token after it is created.
                var srchProcessor = await _srchFactory.ChooseProcesor(processor, method);

                if (srchProcessor is Srch.ISupportCancellationToken supportCancellationToken)
                {
                    supportCancellationToken.CancellationToken = token;
                }

                token.ThrowIfCancellationRequested();
                await srchProcessor.LoadRequest(srp, (key) => srp.Param(key));

                token.ThrowIfCancellationRequested();

                await srchProcessor.PrepareAnswerData(method);

                token.ThrowIfCancellationRequested();
                return srchProcessor.Answer;
            }
            finally
            {
                CloseCurrentConnection();
            }
        }

        private void OpenNewConnection(long currentUserId, CancellationToken cancellationToken)
        {
            // If a context exists for the same user, it returns early and leaves RequestAborted
            // unchanged. A context for another user is dropped and reopened. Only a newly opened
            // context gets the token and the user ISN.
            var currentDeloUser = WorkContext.Current.User();
            if (currentDeloUser != null)
            {
                if (currentDeloUser.ISN_LCLASSIF != currentUserId)
                {
                    CloseCurrentConnection();
                }
                else
                {
                    return;
                }
            }

            App.Facade.Open("");
            WorkContext.Current.RequestAborted = cancellationToken;
            App.Facade.SetUserIsn(currentUserId);

        }

        private void CloseCurrentConnection()
        {
            // Drops the context only when one exists, so calling this twice does nothing the
            // second time.
            if (WorkContext.Current != null)
            {
                WorkContext.DropCurrent();
            }
        }
    }
}
