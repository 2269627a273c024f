/*
 * A stand-in for the Windows API: kernel32's SetConsoleCtrlHandler, for Mono on Linux.
 * SIGINT reaches the handler as CTRL_C_EVENT (0) and SIGTERM as CTRL_CLOSE_EVENT (2), on a thread of
 * this stand-in, never inside the signal handler. A handler that returns false lets the signal's
 * default action follow, as Windows then ends the process.
 */
#include <pthread.h>
#include <signal.h>
#include <stddef.h>
#include <unistd.h>

typedef int (*HandlerRoutine)(int ctrlType);

static HandlerRoutine handler;
static int signalPipe[2] = { -1, -1 };

static void OnSignal(int signalNumber)
{
	unsigned char value = (unsigned char)signalNumber;
	(void)write(signalPipe[1], &value, 1);
}

static void *DeliverSignals(void *argument)
{
	unsigned char signalNumber;

	while (read(signalPipe[0], &signalNumber, 1) == 1)
	{
		HandlerRoutine current = handler;
		if (current == NULL || !current(signalNumber == SIGINT ? 0 : 2))
		{
			signal(signalNumber, SIG_DFL);
			raise(signalNumber);
		}
	}
	return argument;
}

int SetConsoleCtrlHandler(HandlerRoutine routine, int add)
{
	struct sigaction action = { 0 };
	pthread_t thread;

	if (signalPipe[0] < 0)
	{
		if (pipe(signalPipe) != 0 || pthread_create(&thread, NULL, DeliverSignals, NULL) != 0)
		{
			return 0;
		}
		pthread_detach(thread);
	}

	handler = add ? routine : NULL;
	action.sa_handler = add ? OnSignal : SIG_DFL;
	action.sa_flags = SA_RESTART;
	sigaction(SIGINT, &action, NULL);
	sigaction(SIGTERM, &action, NULL);
	return 1;
}
