"""The Pyro4 server PythonDaemon starts: server.py PORT ID --timeout SECONDS.

ID_session, ID_volatile and ID_persistent run Python code with execute_string in a namespace kept
per connection, made anew for each call, or kept for the server's life; each call returns
(None, printed output, error output, succeeded). ID_daemon answers ping. The server stops after
SECONDS without a call.
"""
import argparse
import contextlib
import io
import os
import sys
import threading
import time
import traceback

import Pyro4

sys.path.insert(0, os.path.dirname(os.path.dirname(os.path.abspath(__file__))))
import rennovia

activity = {'last': time.time(), 'running': 0}


@Pyro4.expose
class Executor(object):
    def __init__(self):
        self.namespace = {'__name__': '__main__', 'rennovia': rennovia}

    def execute_string(self, script):
        activity['running'] += 1
        output, error, ok = io.StringIO(), io.StringIO(), True
        with contextlib.redirect_stdout(output), contextlib.redirect_stderr(error):
            try:
                exec(script, self.namespace)
            except BaseException:
                traceback.print_exc()
                ok = False
        activity['running'] -= 1
        activity['last'] = time.time()
        return None, output.getvalue(), error.getvalue(), ok


@Pyro4.behavior(instance_mode='session')
class SessionExecutor(Executor):
    pass


@Pyro4.behavior(instance_mode='percall')
class VolatileExecutor(Executor):
    pass


@Pyro4.behavior(instance_mode='single')
class PersistentExecutor(Executor):
    pass


@Pyro4.expose
class Keeper(object):
    def ping(self):
        activity['last'] = time.time()


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument('port', type=int)
    parser.add_argument('id')
    parser.add_argument('--timeout', type=float, default=300)
    args = parser.parse_args()

    daemon = Pyro4.Daemon(host='localhost', port=args.port)
    daemon.register(SessionExecutor, args.id + '_session')
    daemon.register(VolatileExecutor, args.id + '_volatile')
    daemon.register(PersistentExecutor, args.id + '_persistent')
    daemon.register(Keeper, args.id + '_daemon')

    def stop_when_idle():
        while activity['running'] or time.time() - activity['last'] < args.timeout:
            time.sleep(1)
        daemon.shutdown()

    threading.Thread(target=stop_when_idle, daemon=True).start()
    daemon.requestLoop()


if __name__ == '__main__':
    main()
